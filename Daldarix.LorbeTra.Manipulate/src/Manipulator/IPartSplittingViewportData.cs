/*
 * Declares per-viewport state for splitting parts: an enable flag, the current part instance, an
 * option to show only that part, and a PartSplit event. INotifyPropertyChanged lets property
 * changes be observed.
 */
#region

using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.LorbeTra.Drawing.Interfaces;
// ReSharper restore RedundantUsingDirective

#endregion

namespace Daldarix.LorbeTra.Manipulate.Manipulator
{
    [Obfuscation(Exclude = true)]
    public interface IPartSplittingViewportData : INotifyPropertyChanged
    {
        bool Enabled { get; set; }

        IPartInstanceDataModel CurrentPart { get; }

        bool ShowOnlyActivePart { get; set; }

        event EventHandler<EventArgs> PartSplit;

        void InitializeOnViewport(IViewport viewport);

        void CheckAndClearSelected();

        /// <summary>
        /// Takes both the initial and the current mouse locations rather than a single delta.
        /// </summary>
        void MouseLocationChanged(IViewport viewport, Point mouseLocationInitial, Point mouseLocationCurrent);

        void DoSplit();

        void Reset();
    }
}
