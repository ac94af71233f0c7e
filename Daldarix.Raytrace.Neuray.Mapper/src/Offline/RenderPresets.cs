/*
 * Holds a fixed set of render-context options for offline cloud rendering and turns any option set
 * into one command-line string; the second overload appends bridge or cluster settings taken from
 * a space-separated string.
 */
using System.Collections.Generic;
using System.Text;

namespace Daldarix.Raytrace.Neuray.Mapper.Offline
{
    public static class RenderPresets
    {
        public static IEnumerable<KeyValuePair<string, object>> IrayCloudOffline
        {
            get { 
                // Each get builds a new dictionary, so a caller that changes it does not change
                // what later reads see.
                return new Dictionary<string, object>() 
                    {
                        { "video_mode", "synchronous" },
                        { "video_format", "png" },
                        { "scheduler_mode", "batch" },
                        { "batch_update_interval", 2.01f },
                        { "ui_responsiveness", 0 },
                    };
            }
        }

        public static string AsCommandLineArgument(this IEnumerable<KeyValuePair<string, object>> dict)
        {
            var sb = new StringBuilder("-iray_render_context_options");
            foreach (var kvp in dict)
            {
                // Values are formatted with the current culture, so the 2.01f interval prints as
                // 2,01 under cultures that use a comma separator.
                sb.AppendFormat(" {0} {1}", kvp.Key, kvp.Value);
            }
            return sb.ToString();
        }

        public static string AsCommandLineArgument(this IEnumerable<KeyValuePair<string, object>> dict, string bridgeAddress)
        {
            if (string.IsNullOrEmpty(bridgeAddress))
            {
                return AsCommandLineArgument(dict);
            }

            // Branches on the token count: "A" gives " bridge_address A", "A B" gives "
            // bridge_address A bridge_token B", and three or more tokens pass the whole string
            // after -cluster_desc; doubled spaces produce empty tokens that still count.
            var tokens = bridgeAddress.Split(' ');
            if (tokens.Length <= 1)
            {
                return AsCommandLineArgument(dict) + " bridge_address " + bridgeAddress;
            }

            if (tokens.Length <= 2)
            {
                return AsCommandLineArgument(dict) + " bridge_address " + tokens[0] + " bridge_token " + tokens[1];
            }

            return AsCommandLineArgument(dict) + " -cluster_desc " + bridgeAddress;
        }
    }

}
