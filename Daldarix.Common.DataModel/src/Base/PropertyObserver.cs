namespace Daldarix.Common.DataModel.Base
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;

    using IWeakEventListener = System.Windows.IWeakEventListener;

    /// <summary>
    /// The only purpose of this class is to obfuscate the WPF-specific
    ///   System.Windows.WeakEventManager implementation of the weak event listener
    ///   pattern.  The benefit of obfuscating this is that it effectively makes
    ///   it so that I don't have to write XAML code where I set the value of
    ///   an event.  Please see this page for more information on the weak event
    ///   listener pattern, which is also known as the "event handler which does
    ///   not cause a memory leak" pattern.
    /// http://msdn.microsoft.com/en-us/library/aa970850.aspx
    /// </summary>
    public class PropertyObserver<TPropertySource> : IWeakEventListener
        where TPropertySource : class, INotifyPropertyChanged
    {
        #region Data

        /// <summary>
        /// One handler per property name; registering the same name again replaces the earlier
        /// handler.
        /// </summary>
        readonly Dictionary<string, Action<TPropertySource>> propertyNameToHandlerMap;
        /// <summary>
        /// Held weakly so the observer does not keep the source alive; once the source is
        /// collected, registration calls do nothing.
        /// </summary>
        readonly WeakReference propertySourceRef;

        #endregion // Data

        /// <summary>
        /// Initializes a new instance of <see cref="PropertyObserver{TPropertySource}"/>.
        /// </summary>
        /// <param name="propertySource">
        /// The object to monitor for property changes.
        /// </param>
        public PropertyObserver(TPropertySource propertySource)
        {
            if (propertySource == null)
            {
                throw new ArgumentNullException("propertySource");
            }

            this.propertySourceRef = new WeakReference(propertySource);
            this.propertyNameToHandlerMap = new Dictionary<string, Action<TPropertySource>>();
        }

        /// <summary>
        /// Registers an action to invoke when a property changes.  This method
        ///   can be called multiple times to associate multiple actions with
        ///   multiple property names, but there can only be one action per
        ///   property name.  Duplicate calls to register an action for a single
        ///   property name will result in the only the most recent action being
        ///   associated with the named property.
        /// </summary>
        /// <typeparam name="TPropertyType">
        /// The expected type of the property being observed.
        ///   This allows the compiler to type-check the lambda expression.
        /// </typeparam>
        /// <param name="expression">
        /// A lambda expression like 'p => p.Foo'.
        /// </param>
        /// <param name="handler">
        /// The action to invoke when the property value changes.
        /// </param>
        /// <returns>
        /// This object, so that multiple calls can be easily chained.
        /// </returns>
        public PropertyObserver<TPropertySource> RegisterHandler<TPropertyType>(
            Expression<Func<TPropertySource, TPropertyType>> expression,
            Action<TPropertySource> handler)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            // Only a member access to a property yields a name; fields, method calls or nested
            // paths give null and are rejected.
            string _propertyName = GetPropertyName(expression);
            if (String.IsNullOrEmpty(_propertyName))
            {
                throw new ArgumentException("'expression' did not provide a property name.");
            }

            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }

            // If the source is already gone, the handler is not stored, yet the observer is still
            // returned for chaining.
            TPropertySource _propertySource = this.GetPropertySource();
            if (_propertySource != null)
            {
                this.propertyNameToHandlerMap[_propertyName] = handler;
                // PropertyChangedEventManager holds the listener weakly, so subscribing does not
                // tie this observer's lifetime to the source.
                PropertyChangedEventManager.AddListener(_propertySource, this, _propertyName);
            }

            return this;
        }

        /// <summary>
        /// Shuts off property value monitoring for the given property name and
        ///   action which were previously registered by calling AddHandler.
        /// </summary>
        /// <typeparam name="TPropertyType"></typeparam>
        /// <param name="expression">
        /// A lambda expression like 'p => p.Foo'.
        /// </param>
        /// <returns>
        /// This object, so that multiple calls can be easily chained.
        /// </returns>
        public PropertyObserver<TPropertySource> UnregisterHandler<TPropertyType>(
            Expression<Func<TPropertySource, TPropertyType>> expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            string _propertyName = GetPropertyName(expression);
            if (String.IsNullOrEmpty(_propertyName))
            {
                throw new ArgumentException("'expression' did not provide a property name.");
            }

            TPropertySource _propertySource = this.GetPropertySource();
            // Nothing is removed when the source is gone, so the map keeps the entry in that case.
            if (_propertySource != null && this.propertyNameToHandlerMap.ContainsKey(_propertyName))
            {
                this.propertyNameToHandlerMap.Remove(_propertyName);
                PropertyChangedEventManager.RemoveListener(_propertySource, this, _propertyName);
            }

            return this;
        }

        /// <summary>
        /// Returns the string name of the property identifierd in the given lambda expression.
        /// </summary>
        /// <param name="expression">
        /// A lambda expression like 'p => p.Foo'.
        /// </param>
        /// <returns>
        /// The string name of the property identifierd in the lambda expression.
        /// </returns>
        static string GetPropertyName<TPropertyType>(Expression<Func<TPropertySource, TPropertyType>> expression)
        {
            LambdaExpression lambda = expression;
            MemberExpression memberExpression = null;
            // Value-type properties arrive wrapped in a conversion, for example p => p.Count typed
            // as object, so the operand is unwrapped to reach the member.
            if (lambda.Body is UnaryExpression)
            {
                UnaryExpression unaryExpression = lambda.Body as UnaryExpression;
                if (unaryExpression != null)
                {
                    memberExpression = unaryExpression.Operand as MemberExpression;
                }
            }
            else
            {
                memberExpression = lambda.Body as MemberExpression;
            }

            if (memberExpression != null)
            {
                PropertyInfo propertyInfo = memberExpression.Member as PropertyInfo;

                if (propertyInfo != null)
                {
                    return propertyInfo.Name;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true if the <see cref="T:System.Windows.WeakEventManager" />
        /// subclass is willing to deliver the event to the specified
        /// listener, otherwise false.
        /// </summary>
        /// <returns>
        /// If the specified PropertyChangedEventManager is willing to deliver the event to the specified listener, true, otherwise false.
        ///   
        /// </returns>
        /// <param name="managerType">The System.Type of the System.Windows.WeakEventManager for which the listener
        ///             is registered.</param>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event args that are passed to the listener.</param>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType == typeof(PropertyChangedEventManager))
            {
                // The casts assume the manager only delivers PropertyChanged events raised by a
                // TPropertySource.
                var args = (PropertyChangedEventArgs)e;
                var propertyName = args.PropertyName;
                var typedSender = (TPropertySource)sender;

                // If there is no property name, then we need to batch call all 
                // property handlers.
                if (string.IsNullOrEmpty(propertyName))
                {
                    // ToArray takes a snapshot so a handler that registers or unregisters during
                    // the loop does not invalidate the enumeration.
                    foreach (var action in this.propertyNameToHandlerMap.Values.ToArray())
                    {
                        action(typedSender);
                    }

                    return true;
                }

                Action<TPropertySource> _handler;
                if (this.propertyNameToHandlerMap.TryGetValue(propertyName, out _handler))
                {
                    _handler(typedSender);
                    // Returning false for unregistered names tells the event manager the event was
                    // not handled.
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the source object associated with this weak listener.
        /// </summary>
        /// <returns>
        /// Returns the source object if it's still alive, otherwise <c>default(TPropertySource)</c>
        /// </returns>
        TPropertySource GetPropertySource()
        {
            // Any failure reading the weak target is treated as a collected source and reported as
            // null.
            try
            {
                return (TPropertySource)this.propertySourceRef.Target;
            }
            catch
            {
                return default(TPropertySource);
            }
        }
    }
}
