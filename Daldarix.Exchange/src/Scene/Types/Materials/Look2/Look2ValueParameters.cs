namespace Daldarix.Exchange.Scene.Types.Materials.Look2
{
    /// <summary>
    /// The texts of one value parameter as a Look2 file gives them: the current value, the
    /// default and the allowed range. Any of them may be null when the file leaves it out.
    /// </summary>
    public class Look2ValueParameters
    {
        public string Current { get; set; }

        public string Default { get; set; }

        public string Minimum { get; set; }

        public string Maximum { get; set; }
    }
}
