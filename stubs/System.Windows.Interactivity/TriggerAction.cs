// Stand-in written for this project that replaces the unserved System.Windows.Interactivity
// package. Actions are Freezables so that bindings on them resolve against the element's
// DataContext; there are no behaviors, no other trigger kinds and no design-time support.
namespace System.Windows.Interactivity {
    using System.Windows.Media.Animation;

    public abstract class TriggerAction : Animatable {
        public DependencyObject AssociatedObject { get; internal set; }

        protected abstract void Invoke(object parameter);

        internal void CallInvoke(object parameter) {
            Invoke(parameter);
        }

        protected override Freezable CreateInstanceCore() {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject {
        protected new T AssociatedObject => base.AssociatedObject as T;
    }

    public class TriggerActionCollection : FreezableCollection<TriggerAction> {
        protected override Freezable CreateInstanceCore() {
            return new TriggerActionCollection();
        }
    }
}
