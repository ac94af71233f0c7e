// Stand-in for PhysX.Net (managed wrapper of the native PhysX engine): the flags and modes callers name.
using System;

namespace PhysX
{
    /// <summary>
    /// Declares only a few members of each PhysX.Net enum; the enums of PhysX.Net itself have many
    /// more.
    /// </summary>
    public enum ErrorCode
    {
        InvalidParameter
    }

    public enum VisualizationParameter
    {
        Scale,
        CollisionShapes,
        ActorAxes
    }

    [Flags]
    public enum RigidBodyFlag
    {
        Kinematic = 1
    }

    public enum ForceMode
    {
        Force
    }

    public enum FilterFlag
    {
        Default,
        Suppress
    }

    public enum VehicleUpdateMode
    {
        VELOCITY_CHANGE
    }

    public enum VehicleDrive4WWheelOrder
    {
        FRONT_LEFT,
        FRONT_RIGHT,
        REAR_LEFT,
        REAR_RIGHT
    }

    public enum VehicleDifferentialType
    {
        LS_4W
    }

    public enum VehicleGears
    {
        REVERSE,
        NEUTRAL,
        FIRST,
        SECOND,
        THIRD,
        FOURTH,
        FIFTH
    }
}
