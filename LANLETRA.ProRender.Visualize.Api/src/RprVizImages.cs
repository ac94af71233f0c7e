using Daldarix.Common.Interfaces.Raytrace.Data;

namespace LANLETRA.ProRender.Visualize.Api
{
    /// <summary>
    /// Images by name, shared by every render context; declaring a name again replaces its image.
    /// </summary>
    public class RprVizImages : RprVizCollection<Image>
    {
        public void AddImage(string name, Image image)
        {
            if (Has(name))
            {
                Update(name, image);
            }
            else
            {
                Add(name, image);
            }
        }

        public void RemoveImage(string name)
        {
            Remove(name);
        }

        public Image GetImage(string name)
        {
            return Get(name);
        }
    }
}
