/*
 * A WPF setup page with four part lists, one per wheel corner, each bound to its own untyped data
 * context, plus a title, subtitle and read-only flag exposed as dependency properties. The
 * constructor attaches one shared handler to the Items collection of each list's
 * PART_ExtendedListView. That handler re-raises every add, remove or reset as a single bubbling
 * CollectionChanged routed event from this control. A host can then re-check HasSufficientItems,
 * which is true only when none of the four lists is empty. Dispose removes the same four
 * subscriptions that the constructor added.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Markup;

namespace Daldarix.UI.Physics.VehicleSetupWizard
{
    /// <summary>
    /// Interaction logic for GenericSetupUserControl.xaml
    /// </summary>
    public partial class GenericSetupUserControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Each corner context is an untyped object with a null default, so the control binds to
        /// any data model.
        /// </summary>
        public static readonly DependencyProperty ContextFrontRightProperty =
            DependencyProperty.Register(
                name: "ContextFrontRight",
                propertyType: typeof(object),
                ownerType: typeof(GenericSetupUserControl),
                typeMetadata: new PropertyMetadata(defaultValue: null)
            );

        /// <summary>
        /// The registered name must stay equal to the wrapper property's name, because XAML and
        /// bindings find the property by that name and read the value store directly, skipping the
        /// wrapper accessors.
        /// </summary>
        public static readonly DependencyProperty ContextFrontLeftProperty =
            DependencyProperty.Register(
                name: "ContextFrontLeft",
                propertyType: typeof(object),
                ownerType: typeof(GenericSetupUserControl),
                typeMetadata: new PropertyMetadata(defaultValue: null)
            );

        public static readonly DependencyProperty ContextRearRightProperty =
            DependencyProperty.Register(
                name: "ContextRearRight",
                propertyType: typeof(object),
                ownerType: typeof(GenericSetupUserControl),
                typeMetadata: new PropertyMetadata(defaultValue: null)
            );

        public static readonly DependencyProperty ContextRearLeftProperty =
            DependencyProperty.Register(
                name: "ContextRearLeft",
                propertyType: typeof(object),
                ownerType: typeof(GenericSetupUserControl),
                typeMetadata: new PropertyMetadata(defaultValue: null)
            );

        /// <summary>
        /// The default is an empty string rather than null, so the getter's cast yields "" for a
        /// page whose title was never set.
        /// </summary>
        public static readonly DependencyProperty PageTitleProperty =
            DependencyProperty.Register(
                name: "PageTitle",
                propertyType: typeof(string),
                ownerType: typeof(GenericSetupUserControl),
                typeMetadata: new PropertyMetadata(defaultValue: string.Empty)
            );

        public static readonly DependencyProperty PageSubtitleProperty =
            DependencyProperty.Register(
                name: "PageSubtitle",
                propertyType: typeof(string),
                ownerType: typeof(GenericSetupUserControl),
                typeMetadata: new PropertyMetadata(defaultValue: string.Empty)
            );

        /// <summary>
        /// Registered as bool with a false default; the CLR wrapper below is typed string and converts
        /// the stored value.
        /// </summary>
        public static readonly DependencyProperty IsReadonlyProperty =
            DependencyProperty.Register(
                "IsReadonly",
                typeof(bool),
                typeof(GenericSetupUserControl),
                new PropertyMetadata(false)
        );

        /// <summary>
        /// Bubbling lets a hosting page catch list changes from any of the four corner lists
        /// through one handler.
        /// </summary>
        public static readonly RoutedEvent CollectionChangedEvent = EventManager.RegisterRoutedEvent(
                "CollectionChanged",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(GenericSetupUserControl)
            );

        /// <summary>
        /// The four list views are reached through their PART_ExtendedListView member, so each
        /// named list control must expose that member once the markup is loaded.
        /// </summary>
        public GenericSetupUserControl()
        {
            // This must run before the subscriptions below, because it creates the four named list
            // views they dereference; swapping the order would throw a NullReferenceException.
            InitializeComponent();

            ((INotifyCollectionChanged)this.FrontRightPartSelectionListView.PART_ExtendedListView.Items).CollectionChanged += OnCollectionChanged;
            ((INotifyCollectionChanged)this.RearRightPartSelectionListView.PART_ExtendedListView.Items).CollectionChanged += OnCollectionChanged;
            ((INotifyCollectionChanged)this.FrontLeftPartSelectionListView.PART_ExtendedListView.Items).CollectionChanged += OnCollectionChanged;
            ((INotifyCollectionChanged)this.RearLeftPartSelectionListView.PART_ExtendedListView.Items).CollectionChanged += OnCollectionChanged;
        }

        public object ContextFrontRight
        {
            get { return GetValue(ContextFrontRightProperty); }
            set { SetValue(ContextFrontRightProperty, value); }
        }

        public object ContextFrontLeft
        {
            get { return GetValue(ContextFrontLeftProperty); }
            set { SetValue(ContextFrontLeftProperty, value); }
        }

        public object ContextRearRight
        {
            get { return GetValue(ContextRearRightProperty); }
            set { SetValue(ContextRearRightProperty, value); }
        }

        public object ContextRearLeft
        {
            get { return GetValue(ContextRearLeftProperty); }
            set { SetValue(ContextRearLeftProperty, value); }
        }

        public string PageTitle
        {
            get => (string)GetValue(PageTitleProperty);
            set => SetValue(PageTitleProperty, value);
        }

        public string PageSubtitle
        {
            get => (string)GetValue(PageSubtitleProperty);
            set => SetValue(PageSubtitleProperty, value);
        }

        public string IsReadonly
        {
            // The stored value is a bool, so the getter returns the text "True" or "False". The
            // null check only matters if something stores null into the property.
            get => GetValue(IsReadonlyProperty)?.ToString();
            // Convert.ToBoolean on a string matches "true" and "false" without regard to case and
            // turns a null string into false. For example, "TRUE" stores true and reads back as
            // "True". Any other text, such as "yes" or "1", throws a FormatException here.
            set => SetValue(IsReadonlyProperty, System.Convert.ToBoolean(value));
        }

        /// <summary>
        /// Event to signal when a list's collection changes
        /// </summary>
        public event RoutedEventHandler CollectionChanged
        {
            // Subscribers are stored in the routed-event system rather than in a delegate field,
            // so handlers added on an ancestor for CollectionChangedEvent receive the same bubbled
            // event.
            add => AddHandler(CollectionChangedEvent, value);
            remove => RemoveHandler(CollectionChangedEvent, value);
        }

        /// <summary>
        /// Checks that all four wheel lists have items
        /// </summary>
        public bool HasSufficientItems => !this.FrontRightPartSelectionListView.PART_ExtendedListView.Items.IsEmpty &&
!this.RearRightPartSelectionListView.PART_ExtendedListView.Items.IsEmpty &&
!this.FrontLeftPartSelectionListView.PART_ExtendedListView.Items.IsEmpty &&
!this.RearLeftPartSelectionListView.PART_ExtendedListView.Items.IsEmpty;

        /// <summary>
        /// Detaches the four list handlers added in the constructor.
        /// </summary>
        public void Dispose()
        {
            ((INotifyCollectionChanged)this.FrontRightPartSelectionListView.PART_ExtendedListView.Items).CollectionChanged -= OnCollectionChanged;
            ((INotifyCollectionChanged)this.RearRightPartSelectionListView.PART_ExtendedListView.Items).CollectionChanged -= OnCollectionChanged;
            ((INotifyCollectionChanged)this.FrontLeftPartSelectionListView.PART_ExtendedListView.Items).CollectionChanged -= OnCollectionChanged;
            ((INotifyCollectionChanged)this.RearLeftPartSelectionListView.PART_ExtendedListView.Items).CollectionChanged -= OnCollectionChanged;
        }

        /// <summary>
        /// Turns each plain collection change into a routed event raised from this control.
        /// </summary>
        private void OnCollectionChanged(object sender, System.EventArgs e)
        {
            // The original sender and change arguments are dropped, and the source is always this
            // control. A handler therefore cannot tell which corner changed or how; it has to
            // re-query the lists. For example, after the last item of the rear-left list is
            // removed, HasSufficientItems becomes false.
            RaiseEvent(new RoutedEventArgs(CollectionChangedEvent, this));
        }
    }
}
