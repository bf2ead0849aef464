/*
 * Opens a modal window whose type comes from a TransitionAsDialogMessage, then runs the message's
 * callback command. The window is built through its public parameterless constructor and owned by
 * the window hosting the action.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Markup;
using QuaroTia.Common.Messages;

namespace QuaroTia.Common.Actions {

    /// <summary>
    /// Viewmodelで表示を行いたい一時ウインドウを表示するためのインタラクション。
    /// ViewModelからTransitionAsDialogMessageでインスタンスでウインドウクラスのタイプとViewModelを伝えられることを想定。
    /// </summary>
    [ContentProperty("Message")]
    class TransitionAsDialogAction : TriggerAction<DependencyObject> {

        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(TransitionAsDialogMessage), typeof(TransitionAsDialogAction), new PropertyMetadata());

        public TransitionAsDialogMessage Message {
            get { return (TransitionAsDialogMessage)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        /// <summary>
        /// インタラクション本体のアクション。
        /// </summary>
        /// <param name="parameter"></param>
        protected override void Invoke(object parameter) {
            TransitionAsDialogMessage msg = parameter as TransitionAsDialogMessage;
            // A Message set in XAML wins over the trigger parameter.
            if (Message != null) {
                msg = Message;
            }

            if (msg != null) {
                // Types that are null or not derived from Window are ignored silently.
                if (msg.WindowType == null || !msg.WindowType.IsSubclassOf(typeof(Window))) {
                    return;
                }

                // Without a public parameterless constructor nothing is shown.
                ConstructorInfo cInfo = msg.WindowType.GetConstructor(Type.EmptyTypes);
                if (cInfo == null) {
                    return;
                }

                Window win = (Window)cInfo.Invoke(null);
                win.Owner = Window.GetWindow(AssociatedObject);
                win.ShowDialog();

                // Runs after the dialog closes, whatever its result, and receives the original
                // trigger parameter rather than the message.
                if (msg.CallbackCommand != null) {
                    msg.CallbackCommand.Execute(parameter);
                }
            }

        }
    }
}
