/*
 * Attribute set naming one image file by its Filename string.
 */
using Newtonsoft.Json;

namespace Daldarix.Common.Interfaces.Raytrace.Data
{
    public class ImageFile : AttributeSet
    {
        public string Filename { get; set; }
    }
}
