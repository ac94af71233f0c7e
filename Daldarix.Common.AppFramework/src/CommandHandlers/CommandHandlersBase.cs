/*
 * Holds CommandBinding objects that derived classes add to CommandBindings, and copies them onto
 * or removes them from a WPF element; both methods return the instance so calls can be chained.
 */
using System.Collections;
using System.Windows;
using System.Windows.Input;

namespace Daldarix.Common.AppFramework.CommandHandlers
{
    public class CommandHandlersBase
    {
        protected ArrayList CommandBindings { get; } = new ArrayList();

        public CommandHandlersBase AttachCommandBindings(FrameworkElement element)
        {
            element.CommandBindings.AddRange(this.CommandBindings);
            return this;
        }

        public CommandHandlersBase DetachCommandBindings(FrameworkElement element)
        {
            // Each entry must be a CommandBinding, because the loop casts every item to that type.
            foreach (CommandBinding commandBinding in this.CommandBindings)
                element.CommandBindings.Remove(commandBinding);
            return this;
        }
    }
}
