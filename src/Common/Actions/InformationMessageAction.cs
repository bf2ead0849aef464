/*
 * Shows a message box with only an OK button, owned by the window of the associated element. The
 * text, title and icon come from the InformationMessageEventArgs that the trigger passes in.
 */
namespace QuaroTia.Common.Actions {
    using System.Windows;
    using System.Windows.Interactivity;

    using QuaroTia.Common.Messengers;

    /// <summary>
    /// 通知メッセージ表示アクションクラス
    /// </summary>
    class InformationMessageAction : TriggerAction<DependencyObject> {
        /// <summary>
        /// アクションが起動した際に実行される処理
        /// </summary>
        /// <param name="parameter"></param>
        protected override void Invoke(object parameter) {
            // A null parameter or one of any other type is ignored silently.
            var message = parameter as InformationMessageEventArgs;
            if (message == null) {
                return;
            }

            // Passing the owner window makes the box modal to that window.
            Window owner = System.Windows.Window.GetWindow(this.AssociatedObject);
            MessageBox.Show(owner, message.Message, message.Title,
                MessageBoxButton.OK, message.Icon);
        }

    }
}
