using System;
using Daldarix.Common.Base.TypeConverters;
using Daldarix.Common.Interfaces.Framework;

namespace Daldarix.Common.AppFramework.Modes
{
	/// <summary>
	/// The set of commands associate with single & multi-select manipulators
	/// </summary>
	[System.Reflection.Obfuscation( Exclude = true )]
    public interface IManipulateMode
    {
		/// <summary>
		/// The current mode of importance.  Used to set the Single & Multi-select interface.
		/// </summary>
		ManipulateModes CurrentMode { get; set; }

		/// <summary>
		/// Event handler subscribed to when the Manipulate Mode is changed.
		/// </summary>
		event EventHandler<EventArgs> ModeChanged;

		/// <summary>
		/// Changes to the next mode in the inherited order.
		/// </summary>
		void NextMode();

		/// <summary>
		/// Changes to the previous mode in the inherited order.
		/// </summary>
		void PreviousMode();
    }
}
