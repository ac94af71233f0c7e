/*
 * A view model base that raises PropertyChanged on the thread owning its Dispatcher, even when a
 * property is set from another thread. RaiseThisPropertyChanged fills in the calling member's
 * name.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;

namespace Daldarix.Common.DataModel.ViewModels
{
    [Obfuscation(Exclude = true)]
    public class DispatcherViewModel : DispatcherObject, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        
        public void RaisePropertyChanged(string propertyName)
        {
            // Copying the delegate first means that a handler removed between the null check and
            // the call cannot cause a call on null.
            var handler = PropertyChanged;
            if (handler == null)
                return;
            // On the owning thread the event is raised directly. From any other thread,
            // Dispatcher.Invoke runs it synchronously on the owner and blocks the caller until the
            // handlers finish.
            if (Dispatcher.CheckAccess())
            {
                VerifyAccess();
                handler.RaisePropertyChanged(this, propertyName);
            }
            else
            {
                Dispatcher.Invoke(
                    () =>
                    {
                        handler.RaisePropertyChanged(this, propertyName);
                    });
            }
        }

        /// <summary>
        /// Equivalent to this.RaisePropertyChanged but uses the caller member
        /// name attribute instead of having to use "nameof(PropertyName)" style
        /// arguments.
        /// </summary>
        /// <param name="propertyName"></param>
        protected void RaiseThisPropertyChanged([CallerMemberName] string propertyName = "")
        {
            RaisePropertyChanged(propertyName);
        }
    }
}
