using System.Collections.Generic;

namespace Daldarix.Exchange.Scene.Types.Materials.Look2
{
    /// <summary>
    /// One named value of a Look2 attribute. Its parameters are keyed by component name, for
    /// example "value" for a scalar or "valueX", "valueY" and "valueZ" for a colour.
    /// </summary>
    public class Look2ValueData
    {
        private readonly Dictionary<string, Look2ValueParameters> valueParameters = new Dictionary<string, Look2ValueParameters>();

        public Dictionary<string, Look2ValueParameters> ValueParameters
        {
            get { return valueParameters; }
        }

        public string Name { get; set; }

        public string GuiControlType { get; set; }

        public string GuiName { get; set; }

        public string ValueType { get; set; }
    }
}
