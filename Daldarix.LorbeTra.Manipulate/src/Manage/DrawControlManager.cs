namespace Daldarix.LorbeTra.Manipulate.Manage
{
	using System;
	using System.Collections.Generic;

	using Daldarix.Common.DataModel.Currents;
	using Daldarix.Common.Interfaces.Contexts;
	using Daldarix.Common.Interfaces.Drawing;
	using Daldarix.LorbeTra.Manipulate.Interfaces;

	/// <summary>
	/// Provides a container for active DrawControls.
	/// Meant as a singleton service to support access to the current DrawControl
	/// </summary>
	public class DrawControlManager : IDrawControlManager
	{
		/// <summary>
		/// Controls are kept in insertion order, and the same control can be added more than once
		/// because Add does not check for duplicates.
		/// </summary>
		private readonly List<IDrawControl> drawControls = new List<IDrawControl>();
		private IDrawControl current;

		/// <summary>
		/// Fired when the Current DrawControl has changed
		/// </summary>
		public event EventHandler CurrentChanged;

		/// <summary>
		/// Provides an enumeration over the contained DrawControls
		/// </summary>
		public IEnumerable<IDrawControl> DrawControls
		{
			get
			{
				return this.drawControls;
			}
		}

		/// <summary>
		/// Provides the currently active DrawControl
		/// </summary>
		public IDrawControl Current
		{
			get
			{
				return this.current;
			}
		}

		#region Convenience Properties
		public IViewBaseContext CurrentViewContext
		{
			get
			{
				return this.current == null ? null : this.current.Context;
			}
		}

		public IProjectCurrents CurrentProjectCurrents
		{
			get
			{
				return this.current == null ? null : this.current.Context.Get<IProjectCurrents>();
			}
		}
		#endregion

		/// <summary>
		/// Sets the current DrawControl
		/// </summary>
		/// <param name="drawControl"></param>
		public void SetCurrent(IDrawControl drawControl)
		{
			// Setting the same control again is a no-op, so CurrentChanged fires only on a real
			// change.
			if (this.current == drawControl)
			{
				return;
			}

			this.current = drawControl;

			this.OnCurrentChanged();
		}

		/// <summary>
		/// Adds a DrawControl to the container
		/// </summary>
		/// <param name="drawControl">The DrawControl to add</param>
		public void Add(IDrawControl drawControl)
		{
			this.drawControls.Add(drawControl);

			// The first control added becomes current automatically. Later adds leave the current
			// control unchanged.
			if (this.current == null)
			{
				this.SetCurrent(drawControl);
			}
		}

		/// <summary>
		/// Removes a DrawControl from the container
		/// </summary>
		/// <param name="drawControl">Draw Control to remove</param>
		public void Remove(IDrawControl drawControl)
		{
			// Removing a control that was never added is treated as a caller error and throws.
			if (!this.drawControls.Contains(drawControl))
			{
				throw new ApplicationException();
			}

			this.drawControls.Remove(drawControl);

			// Removing the current control leaves no current control. Another remaining control is
			// not promoted, and listeners see Current as null.
			if (this.current == drawControl)
			{
				this.SetCurrent(null);
			}
		}

		public bool Contains(IDrawControl drawControl)
		{
			return this.drawControls.Contains(drawControl);
		}

		private void OnCurrentChanged()
		{
			if (this.CurrentChanged != null)
			{
				this.CurrentChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// This flag is shared across managers. ManipulatorManager sets it on pick and clears it on
		/// mouse-up, which blocks re-entrant picks.
		/// </summary>
		public bool OngoingAsyncCompositeCommand
		{
			get;
			set;
		}
	}
}
