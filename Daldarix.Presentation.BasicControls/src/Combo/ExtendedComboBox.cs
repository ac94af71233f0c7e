/*
 * A ComboBox that can show its selected item with its own data template, closes its drop-down when
 * items are removed or its item view becomes empty, and raises an event when the bound source
 * gains or loses items. The selected-item template is pushed into the "ContentSite" presenter.
 * OnApplyTemplate finds that presenter, and the property callback updates it after that; a value
 * set before the template is applied is picked up by OnApplyTemplate. Collection notifications
 * come only from an ItemsSource that implements INotifyCollectionChanged.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace Daldarix.Presentation.BasicControls.Combo
{
  public class ExtendedComboBox : ComboBox
  {
    /// <summary>
    /// Changing the template marks layout dirty, since the selected content may change size; the
    /// static callback forwards to the instance method.
    /// </summary>
    public static readonly DependencyProperty SelectionBoxTemplateProperty = DependencyProperty.Register(
        "SelectionBoxTemplate",
        typeof(DataTemplate),
        typeof(ExtendedComboBox),
        new FrameworkPropertyMetadata(
            null,
            FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange,
            OnSelectionBoxTemplateChanged));


    /// <summary>
    /// With the default false, every Remove notification from the items source closes the
    /// drop-down.
    /// </summary>
    public static readonly DependencyProperty StaysOpenOnDeleteProperty = DependencyProperty.Register(
        "StaysOpenOnDelete",
        typeof(bool),
        typeof(ExtendedComboBox),
        new PropertyMetadata(false)
        );

    /// <summary>
    /// Presenter named "ContentSite" in the control template; it stays null until OnApplyTemplate
    /// finds it, and SelectionBoxTemplate has no effect while it is null.
    /// </summary>
    private ContentPresenter selectionBoxHost;


    public ExtendedComboBox()
    {
      // Hooked to the control's own item view, so it keeps working when ItemsSource is replaced.
      Items.CurrentChanged += Items_CurrentChanged;
    }

    /// <summary>
    /// Raised only for Add and Remove actions; the args passed are the source's
    /// NotifyCollectionChangedEventArgs.
    /// </summary>
    public event EventHandler ItemCollectionUpdated;

    public DataTemplate SelectionBoxTemplate
    {
      get
      {
        return (DataTemplate)GetValue(SelectionBoxTemplateProperty);
      }
      set
      {
        SetValue(SelectionBoxTemplateProperty, value);
      }
    }


    public bool StaysOpenOnDelete
    {
      get
      {
        return (bool)GetValue(StaysOpenOnDeleteProperty);
      }
      set
      {
        SetValue(StaysOpenOnDeleteProperty, value);
      }
    }

    private static void OnSelectionBoxTemplateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      ((ExtendedComboBox)sender).OnSelectionBoxTemplateChanged(e);
    }

    protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
    {
      base.OnItemsSourceChanged(oldValue, newValue);

      // A plain list or array raises no change notifications, so nothing is hooked for it.
      var coll = newValue as INotifyCollectionChanged;

      if (coll != null)
      {
        coll.CollectionChanged += OnCollectionChanged;
      }
    }

    private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // Replace, Move and Reset actions neither close the drop-down nor raise
      // ItemCollectionUpdated.
      if (e.Action == NotifyCollectionChangedAction.Remove && !StaysOpenOnDelete)
      {
        IsDropDownOpen = false;
      }

      if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Remove)
      {
        ItemCollectionUpdated?.Invoke(this, e);
      }
    }

    private void OnSelectionBoxTemplateChanged(DependencyPropertyChangedEventArgs e)
    {
      if (selectionBoxHost == null)
      {
        return;
      }

      // Clearing the property falls back to the ComboBox's own SelectionBoxItemTemplate.
      if (e.NewValue != null)
      {
        selectionBoxHost.ContentTemplate = e.NewValue as DataTemplate;
      }
      else
      {
        selectionBoxHost.ContentTemplate = SelectionBoxItemTemplate;
      }
    }

    private void Items_CurrentChanged(object sender, EventArgs e)
    {
      // The current item changed and the view holds no items, so an open drop-down would be empty.
      if (Items.Count < 1)
      {
        IsDropDownOpen = false;
      }
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      // Here we are updating the template to reference 
      // to make the SelectionBox property work
      selectionBoxHost = Template.FindName("ContentSite", this) as ContentPresenter;
      // When no template is set, the presenter keeps whatever ContentTemplate the control template
      // gives it.
      if (selectionBoxHost != null && SelectionBoxTemplate != null)
      {
        selectionBoxHost.ContentTemplate = SelectionBoxTemplate;
      }
    }
  }
}
