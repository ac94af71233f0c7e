/*
 * Declares two bubbling routed events, BeganEditing and EndedEditing, with attached-event Add and
 * Remove accessors so handlers can be attached in XAML. The accessors act only on Control
 * instances and silently ignore any other DependencyObject.
 */
using System.Windows;
using System.Windows.Controls;

namespace Daldarix.Presentation.BasicControls;

public class ControlEvents : DependencyObject
{
    /// <summary>
    /// The owner type is Control, and Bubble routing lets an ancestor handle the event for all
    /// editable descendants.
    /// </summary>
    public static readonly RoutedEvent BeganEditingEvent = EventManager.RegisterRoutedEvent(
        "BeganEditing", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Control));
    public static readonly RoutedEvent EndedEditingEvent = EventManager.RegisterRoutedEvent(
        "EndedEditing", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Control));

    /// <summary>
    /// This and the other three accessors follow the Add/Remove naming pattern WPF needs to
    /// recognise an attached event.
    /// </summary>
    public static void AddBeganEditingHandler(DependencyObject d, RoutedEventHandler handler)
    {
        if (d is Control uie)
        {
            uie.AddHandler(BeganEditingEvent, handler);
        }
    }

    public static void RemoveBeganEditingHandler(DependencyObject d, RoutedEventHandler handler)
    {
        if (d is Control uie)
        {
            uie.RemoveHandler(BeganEditingEvent, handler);
        }
    }

    public static void AddEndedEditingHandler(DependencyObject d, RoutedEventHandler handler)
    {
        if (d is Control uie)
        {
            uie.AddHandler(EndedEditingEvent, handler);
        }
    }

    public static void RemoveEndedEditingHandler(DependencyObject d, RoutedEventHandler handler)
    {
        if (d is Control uie)
        {
            uie.RemoveHandler(EndedEditingEvent, handler);
        }
    }
}
