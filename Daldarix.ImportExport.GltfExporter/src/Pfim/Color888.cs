/*
 * Holds three byte fields, r, g and b, laid out sequentially in that order.
 */
namespace Pfim
{
    internal struct Color888
    {
        public byte r;
        public byte g;
        public byte b;
    }
}
