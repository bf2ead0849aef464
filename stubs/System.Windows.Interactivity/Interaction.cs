// Stand-in written for this project that replaces the unserved System.Windows.Interactivity
// package. It holds an element's event triggers in an attached Freezable collection so that
// they share the element's inheritance context; behaviors are not supported.
namespace System.Windows.Interactivity {
    using System.Collections.Specialized;

    public static class Interaction {
        // Registered under another name so that XAML goes through GetTriggers and adds the items.
        private static readonly DependencyProperty TriggersProperty =
            DependencyProperty.RegisterAttached("ShadowTriggers", typeof(TriggerCollection), typeof(Interaction), new PropertyMetadata(null, OnTriggersChanged));

        public static TriggerCollection GetTriggers(DependencyObject obj) {
            var triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
            if (triggers == null) {
                triggers = new TriggerCollection();
                obj.SetValue(TriggersProperty, triggers);
            }
            return triggers;
        }

        private static void OnTriggersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            // A change inside the collection (a sub-property change) reports the same collection.
            if (e.OldValue == e.NewValue) {
                return;
            }
            (e.OldValue as TriggerCollection)?.Detach();
            (e.NewValue as TriggerCollection)?.Attach(d);
        }
    }

    public class TriggerCollection : FreezableCollection<EventTrigger> {
        private DependencyObject owner;

        public TriggerCollection() {
            ((INotifyCollectionChanged)this).CollectionChanged += OnTriggersChanged;
        }

        internal void Attach(DependencyObject obj) {
            owner = obj;
            foreach (EventTrigger trigger in this) {
                trigger.Attach(obj);
            }
        }

        internal void Detach() {
            foreach (EventTrigger trigger in this) {
                trigger.Detach();
            }
            owner = null;
        }

        protected override Freezable CreateInstanceCore() {
            return new TriggerCollection();
        }

        private void OnTriggersChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (owner == null) {
                return;
            }
            if (e.OldItems != null) {
                foreach (EventTrigger trigger in e.OldItems) {
                    trigger.Detach();
                }
            }
            if (e.NewItems != null) {
                foreach (EventTrigger trigger in e.NewItems) {
                    trigger.Attach(owner);
                }
            }
        }
    }
}
