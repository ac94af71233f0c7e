/*
 * Holds one attribute of a Look2 material as a tree, with child attributes, values and the GUI and
 * export names. Both lists are created once and exposed as the same instances, so callers fill
 * them in place. GetDescendants flattens the tree below one attribute.
 */
using System.Collections.Generic;

namespace Daldarix.Exchange.Scene.Types.Materials.Look2
{
    public class Look2AttributeData
    {
        private readonly List<Look2AttributeData> attributes = new List<Look2AttributeData>();

        private readonly List<Look2ValueData> values = new List<Look2ValueData>();

        public List<Look2AttributeData> Attributes
        {
            get { return attributes; }
        }

        public List<Look2ValueData> Values
        {
            get { return values; }
        }

        public string Name { get; set; }

        public string GuiControlType { get; set; }

        public string GuiName { get; set; }

        public string ExportId { get; set; }

        /// <summary>
        /// Lists every attribute below this one, not including itself, with direct children first
        /// and then each child's descendants in turn. For A with children B and C, where B has
        /// child D, the result is B, C, D.
        /// </summary>
        public List<Look2AttributeData> GetDescendants()
        {
            var attributesAndChildAttributes = new List<Look2AttributeData>();

            attributesAndChildAttributes.AddRange(attributes);

            foreach (var attribute in attributes)
            {
                attributesAndChildAttributes.AddRange(attribute.GetDescendants());
            }

            return attributesAndChildAttributes;
        }
    }
}
