/*
 * Windows Forms window that can be shown, brought to front and disposed; FormClosing comes before
 * FormClosed, and its args can cancel the close.
 */
using System;
using System.Windows.Forms;

namespace Daldarix.Common.Interfaces.Forms
{
    public interface IDeveloperForm : IDisposable
    {
        event FormClosingEventHandler FormClosing;
        event FormClosedEventHandler FormClosed;

        void Show();

        void BringToFront();
    }
}
