/*
 * Maps four bool switches to camelCase JSON keys through Newtonsoft attributes.
 */
using Newtonsoft.Json;

namespace Daldarix.Rendering.ApplicationLayer.Platform._3DEXPERIENCEAPPS
{
    public class SearchGlobalToolbarActions
    {
        [JsonProperty("export")] public bool Export { get; set; }

        [JsonProperty("preview")] public bool Preview { get; set; }

        [JsonProperty("print")] public bool Print { get; set; }

        /// <summary>
        /// Starts true, staying true if JSON omits it; the others default false.
        /// </summary>
        [JsonProperty("saveAsFavorite")] public bool SaveAsFavorite { get; set; } = true;
    }
}
