/*
 * Adds two entry points to the drag panel for outside code. `SetDragElement` starts a drag without
 * a mouse press: it resolves the element the same way a click does, stores the grab offset and
 * captures the mouse, so the following mouse moves drag it through the base class. Unlike a click,
 * it raises no `DraggingWillBegin` event. `SetCanChangeKeyframeTime` switches whether drags may
 * move elements to earlier times.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Daldarix.Common.Animation.AnimationUi
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class KeyframeDragPanel : HorizontalDragPanel
    {
        /// <summary>
        /// The element must be a direct child, or the templated part of one; otherwise the call
        /// returns and no drag starts.
        /// </summary>
        public void SetDragElement(FrameworkElement elementKeyframe, Point offset)
        {
            UIElement newDragElement = null;

            if (elementKeyframe.TemplatedParent is null)
            {
                if (!Children.Contains(elementKeyframe))
                {
                    return;
                }

                newDragElement = elementKeyframe;
            }
            else
            {
                FrameworkElement templatedParent = (FrameworkElement) elementKeyframe.TemplatedParent;

                if (Children.Contains(templatedParent))
                {
                    newDragElement = templatedParent;
                }
                else if (Children.Contains(elementKeyframe))
                {
                    newDragElement = elementKeyframe;
                }
                else
                {
                    return;
                }
            }

            dragElement = newDragElement;

            // Only the x of the offset is used; it should be relative to the element, matching
            // what a mouse press records.
            dragOffset = offset.X;

            Mouse.Capture(this);
        }

        public void SetCanChangeKeyframeTime(bool value)
        {
            canChangeTime = value;
        }
    }
}
