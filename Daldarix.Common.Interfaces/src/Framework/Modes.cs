using System;
using System.Reflection;
using Daldarix.Common.Base.TypeConverters;

namespace Daldarix.Common.Interfaces.Framework
{
    /// <summary>
    /// Flags combine; for example Move with Rotate gives 6.
    /// </summary>
    [Flags]
    [Obfuscation(Exclude = true)]
    public enum ManipulateModes
    {
        None = 0,
        Select = 1,
        Move = 2,
        Rotate = 4,
        Scale = 8,
        XZYaw = 16,
        Pivot = 32,

        /// <summary>
        /// Camera modes take the bits from 64 up to 1024 so they never overlap the object
        /// manipulators.
        /// </summary>
        PolarCamera = 0x40, //64,
        ZoomCamera = 0x80, // 128,
        TwistCamera = 0x100, // 256,
        ShiftCamera = 0x200, // 512,
        LookAtCamera = 0x400, //1024,
        PartSplitting = 0x800, // 2048
        FlyCamera = 0x1000,

        /// <summary>
        /// All is minus one, so every bit is set, including bits not yet defined.
        /// </summary>
        All = -1,
        /// <summary>
        /// For example, Move, Rotate, Scale, XZYaw and Pivot together give 62.
        /// </summary>
        MovementManipulators = Move | Rotate | Scale | XZYaw | Pivot,
        /// <summary>
        /// These five bits add up to 1984.
        /// </summary>
        CameraManipulators = PolarCamera | ZoomCamera | TwistCamera | ShiftCamera | LookAtCamera,
    }
    
    /// <summary>
    /// Cycles through selecting modes and raises ModeChanged when the mode changes.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface ISelectingMode
    {
        SelectingModes CurrentMode { get; set; }
        
        event EventHandler<EventArgs> ModeChanged;

        /// <summary>
        /// Set the model to its next selecting mode.
        /// </summary>
        void NextMode();

        /// <summary>
        /// Set the mode to its previous selecting mode.
        /// </summary>
        void PreviousMode();
    }

    /// <summary>
    /// Enumeration of selecting modes.
    /// </summary>
    [Flags]
    [Obfuscation(Exclude = true)]
    public enum SelectingModes
    {
        None = 0,

        Model = 0x0001,
        Part = 0x0002,
        Material = 0x0004,

        PartGroup = 0x0008,

        Translation = 0x0010,
        Rotation = 0x0020,
        Scale = 0x0040,

        Light = 0x0080,
        Camera = 0x0100,

        /// <summary>
        /// The sub-part modes the viewport's picking and manipulator managers test for.
        /// </summary>
        Face = 0x0080,
        Edge = 0x0100,
        Mesh = 0x0200,
        Solid = 0x0400,
        Measure = 0x0800,

        /// <summary>
        /// All is 15, the four defined bits together.
        /// </summary>
        All = (Model | Part | Material | PartGroup)
    }
}
