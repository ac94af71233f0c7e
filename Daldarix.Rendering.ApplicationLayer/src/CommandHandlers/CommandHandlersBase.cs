using System.Collections;
using System.Windows;
using System.Windows.Input;

namespace Daldarix.Rendering.ApplicationLayer.CommandHandlers
{
    /// <summary> Base of command handlers holding a collection of command bindings. </summary>
    public class CommandHandlersBase
    {
        /// <summary> Attaches the method based command handlers to the calling element. </summary>
        /// 
        /// <param name="element"> The element. </param>
        public CommandHandlersBase AttachCommandBindings(FrameworkElement element)
        {
            // The same binding instances are added to every element, so the handlers are shared
            // across viewports.
            element.CommandBindings.AddRange(commandBindings);
            return this;
        }


        /// <summary> Detaches the specified element. </summary>
        /// 
        /// <param name="element"> The element. </param>
        public CommandHandlersBase DetachCommandBindings(FrameworkElement element)
        {
            // Because the bindings are shared between all the viewports we just need to delete them.
            foreach (CommandBinding commandBinding in commandBindings)
            {
                // Removal works by reference, so it only removes the exact instances that were
                // attached.
                element.CommandBindings.Remove(commandBinding);
            }
            return this;
        }


        /// <summary>
        /// creation of a collection of command bindings
        /// </summary>
        protected readonly ArrayList commandBindings = new ArrayList();
    }
}
