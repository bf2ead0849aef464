/*
 * Shows or hides an indeterminate progress dialog that cannot be cancelled, in response to
 * LoadingDialogMessageEventArgs, and disables the owner window while the dialog is up. The pDialog
 * field carries the open dialog from the show call to the hide call, so a hide has to arrive on
 * the same action instance as its show.
 */
namespace QuaroTia.Common.Actions {
    using System.Windows;
    using System.Windows.Interactivity;

    using QuaroTia.Common.Messengers;
    using QuaroTia.Views;

    /// <summary>
    /// 読み込み中ダイアログ表示アクションクラス
    /// </summary>
    class LoadingDialogMessageAction : TriggerAction<DependencyObject> {
        /// <summary>
        /// プログレスダイアログ
        /// </summary>
        private ProgressDialog pDialog;

        /// <summary>
        /// アクションが起動した際に実行された処理
        /// </summary>
        /// <param name="parameter"></param>
        protected override void Invoke(object parameter) {
            // A null parameter or one of any other type is ignored.
            var message = parameter as LoadingDialogMessageEventArgs;
            if (message == null) {
                return;
            }

            if (message.IsShow) {
                this.ShowProgressDialog(message.Message);
            } else {
                this.CloseProgressDialog();
            }
        }

        /// <summary>
        /// プログレスダイアログ表示
        /// </summary>
        private void ShowProgressDialog(string message) {
            // A second show while a dialog is open is ignored, and the first message stays on
            // screen.
            if (this.pDialog != null) {
                return;
            }

            Window owner = System.Windows.Window.GetWindow(this.AssociatedObject);
            // The window is disabled before the modeless Show so that it takes no input behind the
            // dialog. CloseProgressDialog enables it again.
            owner.IsEnabled = false;
            this.pDialog = new ProgressDialog {
                IsIndeterminate = true,
                IsCancelable = false,
                Owner = owner,
                Message = message
            };
            this.pDialog.Show();

        }

        /// <summary>
        /// プログレスダイアログを閉じる
        /// </summary>
        private void CloseProgressDialog() {
            if(this.pDialog != null) {
                this.pDialog.ForceClose();
                System.Windows.Window.GetWindow(this.AssociatedObject).IsEnabled = true;
            }
            // The field is reset even when nothing was open, so a hide with no dialog showing does
            // nothing.
            this.pDialog = null;
        }

    }
}
