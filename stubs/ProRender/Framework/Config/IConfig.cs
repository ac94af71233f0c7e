// Stand-in for the ProRender framework's settings (LANLETRA.ProRender.Framework.Config.IConfig, JsonConfig), read from a JSON file.
using System.IO;
using Newtonsoft.Json;

namespace LANLETRA.ProRender.Framework.Config
{
    public interface IConfig
    {
        RendererConfig Renderer { get; }
    }

    public class RendererConfig
    {
        /// <summary>
        /// Bit set of the render devices to use.
        /// </summary>
        public uint DeviceFlags { get; set; }
    }

    public class JsonConfig : IConfig
    {
        public RendererConfig Renderer { get; set; } = new RendererConfig();

        public static JsonConfig CreateFromFile(string path)
        {
            return JsonConvert.DeserializeObject<JsonConfig>(File.ReadAllText(path)) ?? new JsonConfig();
        }
    }
}
