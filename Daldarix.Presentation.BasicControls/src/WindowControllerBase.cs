/*
 * Wraps a Window of type T and runs subclass hooks around its first display. Show calls
 * PreFirstShowInitialize before the first Show and PostFirstShowInitialize after it. The post hook
 * hooks closing and hiding so focus goes back to the owner. ShowDialog marks the controller
 * initialized without running the post hook, so a later Show skips both hooks.
 */
using System.Windows;

namespace Daldarix.Presentation.BasicControls
{
    public abstract class WindowControllerBase<T> : IWindowController
        where T : Window
    {
        /// <summary>
        /// Set after the first Show or ShowDialog; after that, neither hook runs again.
        /// </summary>
        private bool initialized;

        public T Window { get; set; }

        protected WindowControllerBase()
        {
        }

        protected WindowControllerBase(T window)
        {
            Window = window;
        }

        public virtual void Show()
        {
            if (!initialized)
            {
                PreFirstShowInitialize();
            }

            Window.Show();

            if (initialized)
            {
                return;
            }

            PostFirstShowInitialize();
            initialized = true;
        }

        public bool? ShowDialog()
        {
            if (!initialized)
            {
                PreFirstShowInitialize();
            }

            initialized = true;

            return Window.ShowDialog();
        }

        protected virtual void PreFirstShowInitialize()
        {
        }

        protected virtual void PostFirstShowInitialize()
        {
            Window.Closing += (a, b) => FocusOwner();
            Window.IsVisibleChanged += (a, b) =>
            {
                if (Window.Visibility == Visibility.Hidden)
                {
                    FocusOwner();
                }
            };
        }

        private void FocusOwner()
        {
            // Help the window option focus go back to the owner when the window disappears.
            if (Window.Owner != null)
            {
                Window.Owner.Focus();
            }
        }
    }
}
