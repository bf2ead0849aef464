/*
 * Asks the version repository for the latest version and reports to a bound command whether the
 * server's version number is higher than the running one. Invoke is async void: it opens a
 * cancelable progress dialog and disables the owner window before the await, and it closes the
 * dialog after the request returns. The pDialog field holds the state shared by these steps. It
 * stops a second dialog from opening and tells CloseProgressDialog whether the window must be
 * enabled again.
 */
namespace QuaroTia.Common.Actions {
    using System;
    using System.Windows;
    using System.Windows.Interactivity;

    using QuaroTia.Common.Commands;
    using QuaroTia.Models.Connection;
    using QuaroTia.Models.Repository;
    using QuaroTia.Properties;
    using QuaroTia.Views;

    /// <summary>
    /// 新バージョン情報を取得するアクションクラス
    /// </summary>
    class GetVersionInfoAction : TriggerAction<DependencyObject> {
        /// <summary>
        /// 新バージョン有無コールバックコマンド
        /// </summary>
        public DelegateCommand<bool> CallbackCommand {
            get {
                return (DelegateCommand<bool>)GetValue(CallbackCommandProperty);
            }
            set {
                SetValue(CallbackCommandProperty, value);
            }
        }
        /// <summary>
        /// コールバックコマンド依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty CallbackCommandProperty =
            DependencyProperty.Register("CallbackCommand", typeof(DelegateCommand<bool>), typeof(GetVersionInfoAction), new PropertyMetadata());

        /// <summary>
        /// アクションが起動した際に実行される処理
        /// </summary>
        protected async override void Invoke(object parameter) {
            // プログレスダイアログ表示
            this.ShowProgressDialog(Languages.ProgressDialogMessageVersionInfoRequesting);

            // The await returns control to the UI thread while the request runs. Cancelling the
            // dialog calls the repository's Cancel through OnProgressDialogCanceled.
            WebApiResponse response = await VersionInfoRepository.SharedInstance().GetVersionInfo(null, null);

            // The dialog is closed before the result is examined, so the owner window is enabled
            // again on every outcome.
            this.CloseProgressDialog();

            if (CallbackCommand != null) {
                bool isUpdate = false;
                if ((response != null) && response.IsSuccess) {
                    VersionInfo versionInfo = (VersionInfo)response.Data;
                    // 現在バージョンの取得
                    int serverVersion = versionInfo.version;
                    int currentVersion = ApplicationInfoRepository.Version();
                    // Versions are compared as plain integers. For example, server 12 against
                    // current 11 gives true, and equal or lower gives false.
                    isUpdate = (serverVersion > currentVersion);
                }
                // A null response or a failed request is reported as false, the same value as "no
                // newer version", so the command cannot tell a failure from an up-to-date install.
                CallbackCommand.Execute(isUpdate);
            }
        }

        #region メッセージボックス表示

        /// <summary>
        /// プログレスダイアログ表示
        /// </summary>
        private void ShowProgressDialog(string message) {
            // While a dialog is already open, a second call does nothing, so dialogs do not stack.
            if (this.pDialog != null) {
                return;
            }

            // The owner window is disabled because Show is modeless and returns at once. Without
            // this the window behind the dialog would still take input.
            Window owner = System.Windows.Window.GetWindow(this.AssociatedObject);
            owner.IsEnabled = false;
            ProgressDialog progressDialog = new ProgressDialog {
                IsIndeterminate = false,
                IsCancelable = true,
                Owner = owner,
                Message = message
            };
            this.pDialog = progressDialog;
            // Cancelling the dialog only asks the repository to stop. The dialog itself is closed
            // by the code that runs after the await.
            progressDialog.ProgressDialogCanceled += this.OnProgressDialogCanceled;
            progressDialog.Show();
        }

        /// <summary>
        /// プログレスダイアログ キャンセル時のコールバック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnProgressDialogCanceled(object sender, EventArgs e) {
            VersionInfoRepository.SharedInstance().Cancel();
        }

        /// <summary>
        /// プログレスダイアログを閉じる
        /// </summary>
        private void CloseProgressDialog() {
            if (this.pDialog != null) {
                this.pDialog.ForceClose();
                // The same window that was disabled in ShowProgressDialog is looked up again and
                // enabled.
                System.Windows.Window.GetWindow(this.AssociatedObject).IsEnabled = true;
            }
            // The field is cleared even when no dialog existed, so the next show starts fresh.
            this.pDialog = null;
        }

        /// <summary>
        /// プログレスダイアログ
        /// </summary>
        private ProgressDialog pDialog;

        #endregion
    }
}
