using System.Reflection;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interaction.Contexts;
using Daldarix.Common.Interfaces.Input;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Xunit;

namespace Daldarix.Tests.Interaction
{
	/// <summary>
	/// A shell context holding the input services, as the application's main shell context does.
	/// </summary>
	[Obfuscation(Exclude = true)]
	[Parent(typeof(IRootContext))]
	public interface IInteractionTestShellContext : IInteractionContext, IHierarchicalContext
	{
	}

	public class InteractionTests
	{
		private static IInteractionTestShellContext CreateShell()
		{
			return ContextManager.CreateStandaloneManager().PromoteDefault<IInteractionTestShellContext>();
		}

		[Fact]
		public void NoDeviceAttached_GivesTheKeyboardAtRestAndTheNullKnob()
		{
			var shell = CreateShell();
			var manager = shell.VirtualInputDeviceManager;

			var driving = Assert.Single(manager.DrivingDeviceStates);
			Assert.Same(shell.WPFInputManager.KeyboardDrivingAdapter.DeviceState, driving);
			Assert.Same(driving, manager.DefaultDrivingDeviceState);
			Assert.Equal(0f, driving.Throttle);
			Assert.Equal(0f, driving.Steering);
			Assert.Equal(0f, driving.Brake);
			Assert.False(driving.HandBrake);

			var knob = Assert.Single(manager.KnobDeviceStates);
			Assert.Equal(Float3.Origin, knob.Translation);
			Assert.Equal(Float3.Origin, knob.Rotation);
			Assert.Null(manager.GetState<IKnobDeviceState>(1));
			Assert.Equal(0, manager.GetCount(typeof(ITargetDevice)));
		}

		[Fact]
		public void KeyboardDriving_RampsThrottleSteeringAndBrakeFromKeyFlags()
		{
			var shell = CreateShell();
			var manager = shell.VirtualInputDeviceManager;
			var keyboard = shell.WPFInputManager.KeyboardDrivingAdapter;
			var driving = manager.DefaultDrivingDeviceState;

			// An update after a pause moves 0.1 s worth at most, which reaches any goal.
			keyboard.ThrottleReverse = true;
			keyboard.SteerLeft = true;
			keyboard.Brake = true;
			keyboard.HandBrake = true;
			System.Threading.Thread.Sleep(150);
			manager.Update();
			float throttle = driving.Throttle, steering = driving.Steering, brake = driving.Brake;

			// Right beside left cancels it; released keys fall back by the time passed
			// (1 ms or a little more: 30 units a second), not at once.
			keyboard.ThrottleReverse = false;
			keyboard.SteerRight = true;
			keyboard.Brake = false;
			System.Threading.Thread.Sleep(1);
			manager.Update();
			Assert.Equal(-1f, throttle);
			Assert.Equal(-1f, steering);
			Assert.Equal(1f, brake);
			Assert.True(driving.HandBrake);
			Assert.InRange(driving.Throttle, -0.99f, -0.01f);
			Assert.InRange(driving.Steering, -0.99f, -0.01f);
			Assert.InRange(driving.Brake, 0.01f, 0.99f);

			keyboard.ThrottleFront = true;
			System.Threading.Thread.Sleep(150);
			manager.Update();
			Assert.Equal(1f, driving.Throttle);
			Assert.Equal(0f, driving.Steering);
			Assert.Equal(0f, driving.Brake);
		}
	}
}
