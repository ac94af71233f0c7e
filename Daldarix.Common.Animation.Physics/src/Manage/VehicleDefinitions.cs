/*
 * Holds the enums shared by the vehicle physics code: indices for car render parts, smoothed input
 * channels, bit flags for collision filtering, and indices for drivable surface and tire types.
 * The NUM and MAX members are counts rather than real entries, so they serve as array sizes and
 * loop bounds.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Graphics.Physics;
using Daldarix.Common.Interaction.Input;
using Daldarix.Common.Interfaces;
using PhysX;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Manipulate.Interfaces;

namespace Daldarix.Common.Animation.Physics.Manage
{
    #region Constants
    internal enum CarPartWheelType
    {
        /// <summary>
        /// The wheels take 0 to 3, the chassis 4 and the windows 5, so a four-wheel car has 6
        /// components.
        /// </summary>
        CAR_PART_FRONT_LEFT_WHEEL = 0,
        CAR_PART_FRONT_RIGHT_WHEEL,
        CAR_PART_REAR_LEFT_WHEEL,
        CAR_PART_REAR_RIGHT_WHEEL,
        CAR_PART_CHASSIS,
        CAR_PART_WINDOWS,
        NUM_CAR4W_RENDER_COMPONENTS,

        // 6W extra wheels.
        CAR_PART_EXTRA_WHEEL0 = NUM_CAR4W_RENDER_COMPONENTS,
        CAR_PART_EXTRA_WHEEL1,

        NUM_CAR6W_RENDER_COMPONENTS,
    };

    internal enum SmoothingInputType
    {
        /// <summary>
        /// Values run from 0 to 4 in the order accelerate, brake, handbrake, steer left, steer
        /// right.
        /// </summary>
        INPUT_ACCEL = 0,
        INPUT_BRAKE,
        INPUT_HANDBRAKE,
        INPUT_STEER_LEFT,
        INPUT_STEER_RIGHT
    };

    /// <summary>
    /// Set the collision flags for simulation and query collisions.
    /// </summary>
    public enum CollisionFlag
    {
        /// <summary>
        /// Each base flag is a single bit (1, 2, 4, 8, 16), so groups can be OR-ed into masks.
        /// </summary>
        COLLISION_FLAG_GROUND = 1 << 0,
        COLLISION_FLAG_WHEEL = 1 << 1,
        COLLISION_FLAG_CHASSIS = 1 << 2,
        COLLISION_FLAG_OBSTACLE = 1 << 3,
        COLLISION_FLAG_DRIVABLE_OBSTACLE = 1 << 4,

        /// <summary>
        /// Each AGAINST mask lists the groups that group collides with; ground is 4|8|16 = 28,
        /// which leaves out both ground itself and wheels.
        /// </summary>
        COLLISION_FLAG_GROUND_AGAINST = COLLISION_FLAG_CHASSIS | COLLISION_FLAG_OBSTACLE | COLLISION_FLAG_DRIVABLE_OBSTACLE,
        COLLISION_FLAG_WHEEL_AGAINST =  COLLISION_FLAG_WHEEL | COLLISION_FLAG_CHASSIS | COLLISION_FLAG_OBSTACLE,
        COLLISION_FLAG_CHASSIS_AGAINST = COLLISION_FLAG_GROUND | COLLISION_FLAG_WHEEL | COLLISION_FLAG_CHASSIS | COLLISION_FLAG_OBSTACLE | COLLISION_FLAG_DRIVABLE_OBSTACLE,
        COLLISION_FLAG_OBSTACLE_AGAINST = COLLISION_FLAG_GROUND | COLLISION_FLAG_WHEEL | COLLISION_FLAG_CHASSIS | COLLISION_FLAG_OBSTACLE | COLLISION_FLAG_DRIVABLE_OBSTACLE,
        /// <summary>
        /// Drivable obstacles use 1|4|8|16 = 29, which covers everything except wheels.
        /// </summary>
        COLLISION_FLAG_DRIVABLE_OBSTACLE_AGAINST = COLLISION_FLAG_GROUND | COLLISION_FLAG_CHASSIS | COLLISION_FLAG_OBSTACLE | COLLISION_FLAG_DRIVABLE_OBSTACLE,
    };

    public enum DrivableSurfaceTypes
    {
        SURFACE_TYPE_MUD = 0,
        SURFACE_TYPE_TARMAC,
        SURFACE_TYPE_SNOW,
        SURFACE_TYPE_GRASS,
        /// <summary>
        /// MAX_NUM_SURFACE_TYPES is 4, the count of the surfaces above it.
        /// </summary>
        MAX_NUM_SURFACE_TYPES
    };

    public enum TireTypes
    {
        TIRE_TYPE_WETS = 0,
        TIRE_TYPE_SLICKS,
        TIRE_TYPE_ICE,
        TIRE_TYPE_MUD,
        MAX_NUM_TIRE_TYPES
    };

    /// <summary>
    /// The same four tire kinds in the same order as TireTypes, without a count member.
    /// </summary>
    public enum TyreType
    {
        Wets,
        Slicks,
        Ice,
        Mud
    }

    #endregion
}
