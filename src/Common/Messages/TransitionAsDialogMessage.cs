/*
 * Names a window type to show as a dialog, together with a callback command. Both are dependency
 * properties, so XAML can bind them and clones keep them.
 */
namespace QuaroTia.Common.Messages {
    using System;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// ダイアログとして表示するウインドウのメッセージ
    /// </summary>
    public class TransitionAsDialogMessage : Freezable {
        /// <summary>
        /// Holds a Type rather than a window instance, and reads null until it is set.
        /// </summary>
        public static readonly DependencyProperty WindowTypeProperty =
            DependencyProperty.Register("WindowType", typeof(Type), typeof(TransitionAsDialogMessage), new PropertyMetadata());
        public static readonly DependencyProperty CallbackCommandProperty =
            DependencyProperty.Register("CallbackCommand", typeof(ICommand), typeof(TransitionAsDialogMessage), new PropertyMetadata());

        public Type WindowType {
            get { return (Type)GetValue(WindowTypeProperty); }
            set { SetValue(WindowTypeProperty, value); }
        }

        /// <summary>
        /// Reads null until it is set, so code that executes it has to check first.
        /// </summary>
        public ICommand CallbackCommand {
            get { return (ICommand)GetValue(CallbackCommandProperty); }
            set { SetValue(CallbackCommandProperty, value); }
        }

        protected override Freezable CreateInstanceCore() {
            return new TransitionAsDialogMessage();
        }
    }
}
