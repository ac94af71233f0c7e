using Newtonsoft.Json;

namespace Daldarix.Common.Interfaces.Raytrace.Data
{
	/// <summary>
	/// Instances are used to create unique copies of "attached" elements with different transforms, 
	/// thus allowing a large number of duplicates without storing multiple copies of a particular node/inode.
	/// </summary>
    public class Instance : AttributeSet
    {
        /// <summary>
        /// An empty name means the instance is attached to nothing yet.
        /// </summary>
        public Instance()
        {
            Attached = "";
        }

        /// <summary>
        /// Name of element that instance is attached to, 
        /// typically one of [inodes, nodes, groups, graphs, materials, etc ...].
        /// </summary>
        public string Attached { get; set; }
    }
}
