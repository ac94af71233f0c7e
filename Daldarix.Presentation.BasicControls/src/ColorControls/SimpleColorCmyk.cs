namespace Daldarix.Presentation.BasicControls.ColorControls
{
    /// <summary>
    /// Cyan, magenta, yellow and black fractions, each in 0..1.
    /// </summary>
    public struct SimpleColorCmyk
    {
        public double C { get; set; }

        public double M { get; set; }

        public double Y { get; set; }

        public double K { get; set; }
    }
}
