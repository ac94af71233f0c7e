/*
 * Carries the result of a sub-viewport selection: the index of the chosen sub-viewport and a
 * snapshot of its currents, both set by the constructor.
 */
using Daldarix.Common.DataModel.Currents;
using System;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
   public class SelectedSubViewportChangedEventArgs : EventArgs
   {
      public int SelectedIndex { get; set; }
      public SimpleCurrents NewCurrents { get; set; }

      public SelectedSubViewportChangedEventArgs(int selectedIndex, SimpleCurrents newCurrents)
      {
         SelectedIndex = selectedIndex;
         NewCurrents = newCurrents;
      }
   }
}
