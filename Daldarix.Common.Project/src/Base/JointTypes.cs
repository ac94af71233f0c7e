/*
 * Enumerates joint roles: None, Body, four wheels, four calipers, four suspensions, steering
 * wheel, four doors and trailer.
 */
namespace Daldarix.Common.Project.Base
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum JointTypes
    {
        None,
        Body,
        FrontLeftWheel,
        FrontRightWheel,
        RearLeftWheel,
        RearRightWheel,
        FrontLeftCaliper,
        FrontRightCaliper,
        RearLeftCaliper,
        RearRightCaliper,
        FrontLeftSuspension,
        FrontRightSuspension,
        RearLeftSuspension,
        RearRightSuspension,
        SteeringWheel,
        LeftFrontDoor,
        LeftRearDoor,
        RightFrontDoor,
        RightRearDoor,
        Trailer,
    }
}
