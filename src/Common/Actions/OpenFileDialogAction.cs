/*
 * Shows either a folder picker or a file picker, chosen by OpenFileDialogMessage.IsFolder, and
 * writes the chosen path back into the message, or null on cancel. It then calls the message's
 * callback. The message comes from the Message property when that is set, and from the trigger
 * parameter otherwise.
 */
namespace QuaroTia.Common.Actions {
    using System;
    using System.Windows;
    using System.Windows.Interactivity;
    using System.Windows.Markup;

    using QuaroTia.Common.Dialog;
    using QuaroTia.Common.Messages;

    /// <summary>
    /// ファイルダイアログを開くアクションクラス
    /// </summary>
    [ContentProperty("Message")]
    class OpenFileDialogAction : TriggerAction<DependencyObject> {
        /// <summary>
        /// ファイル選択ダイアログのメッセージ
        /// </summary>
        public OpenFileDialogMessage Message {
            get {
                return (OpenFileDialogMessage)GetValue(MessageProperty);
            }
            set {
                SetValue(MessageProperty, value);
            }
        }
        /// <summary>
        /// ファイル選択ダイアログのメッセージ依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(OpenFileDialogMessage), typeof(OpenFileDialogAction), new PropertyMetadata());

        /// <summary>
        /// アクションが起動した際に実行される処理
        /// </summary>
        /// <param name="parameter"></param>
        protected override void Invoke(object parameter) {
            var message = parameter as OpenFileDialogMessage;

            // A Message set on the action replaces whatever the trigger passed in.
            if (this.Message != null) {
                message = this.Message;
            }

            if (message != null) {
                // Openするディレクトリが指定されていなければホームディレクトリ
                string initialDir = message.InitialDirectory;
                // A null or empty initial directory falls back to the user's Personal folder,
                // which is the Documents folder.
                if (String.IsNullOrEmpty(initialDir)) {
                    initialDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }

                if (message.IsFolder) {
                    OpenFolderDialog openFolderDialog = new OpenFolderDialog {
                        Description = message.Description, ShowNewFolderButton = false
                    };
                    var result = openFolderDialog.ShowDialog();
                    // Only a true result counts as a choice. A false or null result from
                    // cancelling or closing the dialog stores null.
                    message.ResultPath = (result == true) ? openFolderDialog.SelectedPath : null;
                } else {
                    Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog() {
                        InitialDirectory = initialDir,
                        Filter = message.Filter,
                        Title = message.Title
                    };
                    var result = dialog.ShowDialog();
                    // FileName is read only after confirmation, so a cancelled picker never leaks
                    // a stale name into ResultPath.
                    message.ResultPath = result == true ? dialog.FileName : null;
                }

                // The callback runs on both outcomes, so it must handle a null ResultPath.
                message.InvokeCallback();
            }
        }

    }
}
