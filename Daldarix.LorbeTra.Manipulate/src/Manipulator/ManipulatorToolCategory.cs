namespace Daldarix.LorbeTra.Manipulate.Manipulator
{
    /// <summary>
    /// Mouse actor priorities of the tools that sit beside the manipulators. Actors are tried from
    /// the highest priority down, so an overlay tool sees a click before the mode's manipulator
    /// (1) and the camera actors the key manager sets (2 for the wheel, 4 for the buttons).
    /// </summary>
    public static class ManipulatorToolCategory
    {
        public const int Overlay = 8;
    }
}
