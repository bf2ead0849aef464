// Stand-in written for this project that replaces the unserved System.Windows.Interactivity
// package. The trigger subscribes by reflection to an event with a (sender, args) shape on
// SourceObject or on its element and passes the args to its actions; an unknown event name is
// ignored, and there are no conditions, routed-event lookup or design-time support.
namespace System.Windows.Interactivity {
    using System.Collections.Specialized;
    using System.Reflection;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;

    [ContentProperty("Actions")]
    public class EventTrigger : Animatable {
        /// <summary>
        /// EventName defaults to null here, so a trigger without it never subscribes. In
        /// System.Windows.Interactivity it defaults to Loaded.
        /// </summary>
        public static readonly DependencyProperty EventNameProperty =
            DependencyProperty.Register("EventName", typeof(string), typeof(EventTrigger), new PropertyMetadata(null, OnSourceChanged));

        public static readonly DependencyProperty SourceObjectProperty =
            DependencyProperty.Register("SourceObject", typeof(object), typeof(EventTrigger), new PropertyMetadata(null, OnSourceChanged));

        private static readonly DependencyPropertyKey ActionsPropertyKey =
            DependencyProperty.RegisterReadOnly("Actions", typeof(TriggerActionCollection), typeof(EventTrigger), new PropertyMetadata());

        public static readonly DependencyProperty ActionsProperty = ActionsPropertyKey.DependencyProperty;

        private static readonly MethodInfo OnEventMethod =
            typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic);

        private DependencyObject associatedObject;
        private object eventSource;
        private EventInfo eventInfo;
        private Delegate handler;

        public EventTrigger() {
            var actions = new TriggerActionCollection();
            ((INotifyCollectionChanged)actions).CollectionChanged += OnActionsChanged;
            SetValue(ActionsPropertyKey, actions);
        }

        public string EventName {
            get { return (string)GetValue(EventNameProperty); }
            set { SetValue(EventNameProperty, value); }
        }

        public object SourceObject {
            get { return GetValue(SourceObjectProperty); }
            set { SetValue(SourceObjectProperty, value); }
        }

        public TriggerActionCollection Actions => (TriggerActionCollection)GetValue(ActionsProperty);

        internal void Attach(DependencyObject obj) {
            associatedObject = obj;
            foreach (TriggerAction action in Actions) {
                action.AssociatedObject = obj;
            }
            Subscribe();
        }

        internal void Detach() {
            Unsubscribe();
            foreach (TriggerAction action in Actions) {
                action.AssociatedObject = null;
            }
            associatedObject = null;
        }

        protected override Freezable CreateInstanceCore() {
            return new EventTrigger();
        }

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ((EventTrigger)d).Subscribe();
        }

        private void OnActionsChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (e.OldItems != null) {
                foreach (TriggerAction action in e.OldItems) {
                    action.AssociatedObject = null;
                }
            }
            if (e.NewItems != null) {
                foreach (TriggerAction action in e.NewItems) {
                    action.AssociatedObject = associatedObject;
                }
            }
        }

        private void Subscribe() {
            Unsubscribe();
            if (associatedObject == null || string.IsNullOrEmpty(EventName)) {
                return;
            }
            // Once SourceObject is given (or bound), only it is used, even while it is still null.
            bool hasSource = ReadLocalValue(SourceObjectProperty) != DependencyProperty.UnsetValue;
            object source = hasSource ? SourceObject : associatedObject;
            EventInfo info = source?.GetType().GetEvent(EventName);
            if (info == null) {
                return;
            }
            handler = Delegate.CreateDelegate(info.EventHandlerType, this, OnEventMethod);
            info.AddEventHandler(source, handler);
            eventSource = source;
            eventInfo = info;
        }

        private void Unsubscribe() {
            if (eventInfo != null) {
                eventInfo.RemoveEventHandler(eventSource, handler);
            }
            eventSource = null;
            eventInfo = null;
            handler = null;
        }

        private void OnEvent(object sender, object e) {
            foreach (TriggerAction action in Actions) {
                action.CallInvoke(e);
            }
        }
    }
}
