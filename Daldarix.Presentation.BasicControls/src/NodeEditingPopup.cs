/*
 * Provides a popup editor whose Open sets IsOpen through a zero-delay main-dispatcher call and
 * whose template content is capped at 450 units wide.
 */
using Daldarix.Common.Base.General;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Daldarix.Presentation.BasicControls
{
    public class NodeEditingPopup : PopupEditor
    {
        public void Open()
        {
            Helpers.DelayInvoke.OnMainDispatcher(new VoidDelegate(() => IsOpen = true), TimeSpan.Zero);
        }

        public void Close()
        {
            // Unlike Open, Close sets IsOpen at once.
            IsOpen = false;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            var part_ContentPresenter = this.Template.FindName("PART_ContentPresenter", this) as ContentPresenter;
            if (part_ContentPresenter != null)
            {
                part_ContentPresenter.MaxWidth = 450;
            }
        }
    }
}
