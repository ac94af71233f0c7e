/*
 * Disposable form that can be shown, brought to front and reports when it closes.
 */
using System;
using System.Windows.Forms;

namespace Daldarix.Common.Interfaces.Forms
{
    public interface IToneMappingForm : IDisposable
    {
        event FormClosedEventHandler FormClosed;
        void BringToFront();
        void Show();
    }
}
