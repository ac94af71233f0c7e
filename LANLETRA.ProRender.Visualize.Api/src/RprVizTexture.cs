using LANLETRA.ProRender.Framework.Events;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace LANLETRA.ProRender.Visualize.Api
{
    /// <summary>
    /// A texture names its image; the texture lookup shader that uses it hands over its settings.
    /// </summary>
    public class RprVizTexture
    {
        public string Name { get; }
        public string ImageName { get; }
        public AttributeSet Attributes { get; private set; }

        public RprVizTexture(string name, string imageName, IEventAggregator events)
        {
            Name = name;
            ImageName = imageName;
        }

        public void SetAttributes(AttributeSet attributes)
        {
            Attributes = attributes;
        }
    }

    public class RprVizTextures : RprVizCollection<RprVizTexture>
    {
        public void Add(RprVizTexture texture)
        {
            Add(texture.Name, texture);
        }
    }
}
