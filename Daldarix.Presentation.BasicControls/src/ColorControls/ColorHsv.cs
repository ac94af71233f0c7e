namespace Daldarix.Presentation.BasicControls.ColorControls
{
    /// <summary>
    /// Hue in degrees [0, 360), saturation and value in 0..1.
    /// </summary>
    public class ColorHsv
    {
        public ColorHsv(double h, double s, double v)
        {
            H = h;
            S = s;
            V = v;
        }

        public double H { get; set; }

        public double S { get; set; }

        public double V { get; set; }
    }
}
