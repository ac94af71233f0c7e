using System.Reflection;
using System.Windows;
using System.Windows.Media.Media3D;
using Daldarix.Common.Interfaces.Input;

namespace Daldarix.Common.Interaction.WPF
{
    [Obfuscation(Exclude = true)]
    public interface IWPFInputManager : IInputDeviceManager
    {
        /// <summary>
        /// Single adapter that turns key presses into driving flags; consumers read its properties
        /// instead of the keys themselves.
        /// </summary>
        IWPFKeyboardDrivingAdapter  KeyboardDrivingAdapter { get; }
    }
    /// <summary>
    /// Each flag holds only whether its key is down, with no amount. Opposing flags such as
    /// ThrottleFront and ThrottleReverse, or SteerLeft and SteerRight, can both be true at once, so
    /// consumers must settle which one wins.
    /// </summary>
    public interface IWPFKeyboardDrivingAdapter : IDeviceAdapter
    {
        /// <summary>
        /// The throtle is being depressed
        /// </summary>
        bool    ThrottleFront { get; set; }

        /// <summary>
        /// The reverse throtle is being depressed
        /// </summary>
        bool    ThrottleReverse { get; set; }

        /// <summary>
        /// The steer left key is being depressed
        /// </summary>
        bool    SteerLeft { get; set; }

        /// <summary>
        /// The steer right key is being depressed
        /// </summary>
        bool    SteerRight { get; set; }

        /// <summary>
        /// The brake key is being depressed
        /// </summary>
        bool    Brake { get; set; }

        /// <summary>
        /// The hand brake key is being depressed
        /// </summary>
        bool    HandBrake { get; set; }
    }
}
