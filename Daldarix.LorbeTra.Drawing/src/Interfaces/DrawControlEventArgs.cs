/*
 * Event arguments carrying a single draw control, assigned in the constructor and read-only
 * afterwards.
 */
using System;

using Daldarix.Common.Interfaces.Drawing;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
	public class DrawControlEventArgs : EventArgs
	{
		public IDrawControl DrawControl {
			get;
		}
		public DrawControlEventArgs( IDrawControl drawControl ) {
			DrawControl = drawControl;
		}
	}
}
