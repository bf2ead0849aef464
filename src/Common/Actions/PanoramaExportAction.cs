/*
 * Converts the selected input images into one equirectangular output of HD (1920x960) or 4K
 * (3840x1920) and lets the user save it as an mp4. Invoke validates the message, asks for the size
 * in PanoramaExportWindow, and then queues StartTransform on the dispatcher. The transform reports
 * progress and completion through callbacks that marshal back to the UI thread. Each run's state
 * lives in instance fields that Invoke resets: input paths, temporary output path, chosen export
 * path, size, gamma and the cancel flag. The temporary directory is emptied on each of the three
 * completion branches.
 */
namespace QuaroTia.Common.Actions {
    using System;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Interactivity;
    using System.Windows.Markup;

    using QuaroTia.Common.Messages;
    using QuaroTia.Properties;
    using QuaroTia.Utils;
    using QuaroTia.ViewModels;
    using QuaroTia.Views;

    /// <summary>
    /// パノラマ画像への変換アクションクラス
    /// </summary>
    [ContentProperty("Message")]
    class PanoramaExportAction : TriggerAction<DependencyObject> {
        /// <summary>
        /// 変換するHD画像のWidth
        /// </summary>
        static private int OutputSizeHDWidth = 1920;
        /// <summary>
        /// 変換するHD画像のHeight
        /// </summary>
        static private int OutputSizeHDHeight = 960;
        /// <summary>
        /// 変換する4K画像のWidth
        /// </summary>
        static private int OutputSize4KWidth = 3840;
        /// <summary>
        /// 変換する4K画像のHeight
        /// </summary>
        static private int OutputSize4KHeight = 1920;
        /// <summary>
        /// プログレスダイアログ
        /// </summary>
        private ProgressDialog pDialog;
        /// <summary>
        /// 変換するイメージファイルパス
        /// </summary>
        string[] InputFilePaths;

        /// <summary>
        /// 変換したイメージファイルパス
        /// </summary>
        string OutputFilePath;

        /// <summary>
        /// 書き出し先ファイルパス
        /// </summary>
        string ExportFilePath;

        /// <summary>
        /// 変換するイメージのサイズタイプ
        /// </summary>
        SNSSizeType SNSSizeType;

        /// <summary>
        /// ガンマ値
        /// </summary>
        int Gamma;

        /// <summary>
        /// パノラマ静止画作成がキャンセルからの処理かどうか
        /// </summary>
        bool isCanceled;

        /// <summary>
        /// 座標変換のコールバック
        /// </summary>
        public EquirectangularTransform2.OnCompleteMethod _onCompleteMethod;

        /// <summary>
        /// 動画情報メッセージ
        /// </summary>
        public PanoramaExportMessage Message {
            get {
                return (PanoramaExportMessage)GetValue(MessageProperty);
            }
            set {
                SetValue(MessageProperty, value);
            }
        }
        /// <summary>
        /// 動画情報メッセージ依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(PanoramaExportMessage), typeof(PanoramaExportAction), new PropertyMetadata());

        /// <summary>
        /// アクションが起動した際に実行される処理
        /// </summary>
        /// <param name="parameter"></param>
        protected override void Invoke(object parameter) {
            var message = parameter as PanoramaExportMessage;

            // A Message set on the action takes precedence over the trigger parameter.
            if (this.Message != null) {
                message = this.Message;
            }

            // メッセージが無い
            if (message == null) {
                // With no message at all, the user sees the same "no source file" error as for an
                // empty path list.
                DisplayErrorMessage(Languages.ErrorMessageSourceFileNotSelected);
                return;
            }

            // ファイルパスが無い
            if ((message.InputFilePaths == null) || (message.InputFilePaths.Count() == 0)) {
                // An empty array is treated like a missing one. For example, zero paths show the
                // error and nothing opens.
                DisplayErrorMessage(Languages.ErrorMessageSourceFileNotSelected);
                return;
            }


            // These fields are reset at the start of each run so that values from an earlier
            // export cannot carry over. The size defaults to HD until the export window reports a
            // choice.
            this.pDialog = null;
            this.InputFilePaths = null;
            this.OutputFilePath = null;
            this.SNSSizeType = Common.SNSSizeType.SizeHD;
            this.isCanceled = false;

            this.InputFilePaths = message.InputFilePaths;
            this.Gamma = message.InputGamma;

            Window owner = System.Windows.Window.GetWindow(this.AssociatedObject);
            PanoramaExportWindow exportWindow = new PanoramaExportWindow() {
                Owner = owner
            };
            // ShowDialog blocks until the export window closes. Only an explicit true result
            // continues, and cancelling or closing the window ends the run without a transform.
            var result = exportWindow.ShowDialog();
            if (result == true) {
                // The chosen size is read from the window's view model, which must be a
                // PanoramaExportWindowViewModel or the cast throws.
                var viewModel = (PanoramaExportWindowViewModel)exportWindow.DataContext;
                this.SNSSizeType = viewModel.SNSSizeType;

                // The transform writes to a fresh temporary path. The file is later passed to
                // MovieTagInjection together with the path the user chose.
                this.OutputFilePath = FilePathUtil.GetTmpFilePath();
                // The work is queued rather than run inline. The progress dialog opens only when
                // StartTransform reports that the transform started, so a failed start shows just
                // its error box.
                base.Dispatcher.InvokeAsync(() => {
                    if (StartTransform(this.InputFilePaths, this.OutputFilePath, this.Gamma, message.InputRotateAngle, this.SNSSizeType)) {
                        // 変換中ダイアログの表示
                        ShowProgressDialog(Languages.ProcessingEncoderMessage);
                    }
                });
            }
        }

        /// <summary>
        /// パノラマ静止画作成
        /// </summary>
        /// <param name="inFiles">変換する静止画ファイル</param>
        /// <param name="outFile">出力先ファイル</param>
        /// <param name="gamma">ガンマ値</param>
        /// <param name="rotateAngle">回転角度</param>
        /// <param name="size">出力したいサイズ</param>
        /// <returns>変換の開始結果</returns>
        private bool StartTransform(string[] inFiles, string outFile, int gamma, float rotateAngle, SNSSizeType size) {
            // Any size other than Size4K uses the HD dimensions: Size4K gives 3840x1920 and
            // everything else gives 1920x960.
            int ConvertWidth = OutputSizeHDWidth;
            int ConvertHeight = OutputSizeHDHeight;
            if (size == Common.SNSSizeType.Size4K) {
                ConvertWidth = OutputSize4KWidth;
                ConvertHeight = OutputSize4KHeight;
            }

            this.SNSSizeType = size;
            this._onCompleteMethod = OnEquirectangularTransform2Complete;

            EquirectangularTransform2.ErrorInfo error;
            // ProcessFiles returns whether the transform started and reports any failure reason
            // through error. The progress and completion callbacks are handed to it directly.
            bool success =
            EquirectangularTransform2.SharedInstance().ProcessFiles(this, inFiles, outFile, gamma, rotateAngle, ConvertWidth, ConvertHeight,
                OnEquirectangularTransform2Progress, OnEquirectangularTransform2Complete, out error);

            if (!success) {
                string msg;
                // An InvalidType error maps to the message that a large size cannot be exported.
                // Every other error maps to the generic transform failure message.
                if (EquirectangularTransform2.ErrorInfo.InvalidType == error) {
                    msg = Languages.ErrorMessageCannotExportLargeSize;
                }
                else {
                    msg = Languages.ErrorMessageTransformFailed;
                }
                DisplayErrorMessage(msg);
                // Returning false keeps Invoke from opening the progress dialog.
                return false;
            }

            return true;
        }

        /// <summary>
        /// パノラマ変換完了時のコールバック
        /// </summary>
        /// <param name="success">変換結果</param>
        public void OnEquirectangularTransform2Complete(bool success) {
            // The body touches dialogs and windows, so it is marshalled to the UI thread through
            // the dispatcher.
            base.Dispatcher.InvokeAsync(() => {
                // キャンセルされていれば一時ファイル削除して終了
                if (isCanceled) {
                    // Cancelling sets isCanceled and then calls this method with false. Any
                    // completion that arrives later also lands here, so it only cleans up and
                    // shows no error.
                    this.DeleteTmpFiles();
                    this.CloseProgressDialog();
                    return;
                }

                if (success) {
                    // The bar is set to full before the dialog closes, so a finished run never
                    // closes short of 100.
                    this.UpdateProgressDialog(100);
                    this.CloseProgressDialog();

                    // If the user cancels the save dialog, nothing is written, but the temporary
                    // files are still deleted below.
                    if (ShowFileSaveDialog()) {

                        // MP4ファイルにMono region情報を追加する
                        MovieTagInjection movieInjection = new MovieTagInjection {
                            filePath = OutputFilePath
                        };
                        // The temporary output and the chosen export path go to MovieTagInjection
                        // with Mono stereo mode. The confirmation and Explorer appear only when
                        // this returns true.
                        bool isSuccess = movieInjection.Injection(MovieTagInjection.StereoMode.Mono, this.ExportFilePath);
                        if (isSuccess) {
                            DisplayInfoMessage(Languages.ScreenCaptureCompleted);
                            // Explorer opens with the saved file selected. The path follows the
                            // /select, switch directly after the comma.
                            System.Diagnostics.Process.Start("explorer.exe", @"/select," + this.ExportFilePath);
                        }
                    }

                    // 一時ファイルを削除
                    this.DeleteTmpFiles();
                } else {
                    // On failure the cleanup runs before the error box, so the temporary files are
                    // gone even while the message is shown.
                    this.DeleteTmpFiles();
                    this.CloseProgressDialog();
                    DisplayErrorMessage(Languages.ErrorMessageTransformFailed);
                }
            });
        }

        /// <summary>
        /// パノラマ変換進捗時のコールバック
        /// </summary>
        /// <param name="progress">進捗</param>
        public void OnEquirectangularTransform2Progress(float progress) {
            base.Dispatcher.InvokeAsync(() => {
                // Progress arrives as a fraction and is mapped onto the dialog's 0 to 100 range.
                // For example, 0.375 becomes 37 because the cast truncates.
                UpdateProgressDialog((int)(100 * progress));
            });
        }

        #region ダイアログ表示(ProgressDialog)

        /// <summary>
        /// プログレスダイアログ表示
        /// </summary>
        private void ShowProgressDialog(string message) {
            // The owner window is not disabled here because ShowDialog below already makes the
            // dialog modal.
            Window owner = System.Windows.Window.GetWindow(this.AssociatedObject);
            this.pDialog = new ProgressDialog {
                Minimum = 0,
                Maximum = 100,
                IsIndeterminate = false,
                IsCancelable = true,
                Owner = owner,
                Message = message
            };
            this.pDialog.ProgressDialogCanceled += this.OnProgressDialogCanceled;
            // ShowDialog blocks inside the queued dispatcher callback. Its nested message loop
            // keeps processing the queued progress and completion callbacks, and it returns when
            // the dialog is closed.
            this.pDialog.ShowDialog();
        }

        /// <summary>
        /// プログレスダイアログのメッセージリセット
        /// </summary>
        /// <param name="message">メッセージ</param>
        private void ResetProgressMessage(string message) {
            // When no dialog is open this does nothing. Otherwise it replaces the text and moves
            // the bar back to 0.
            if (this.pDialog != null) {
                this.pDialog.Message = message;
                this.pDialog.Value = 0;
            }
        }

        /// <summary>
        /// プログレスダイアログの表示情報
        /// </summary>
        /// <param name="progress">進捗</param>
        private void UpdateProgressDialog(int progress) {
            // This method requires pDialog to be set, because it uses the field with no null
            // check.
            this.pDialog.Value = progress;
        }

        /// <summary>
        /// プログレスダイアログを閉じる
        /// </summary>
        private void CloseProgressDialog() {
            // The field stays set after closing. Invoke clears it at the start of the next run.
            if (this.pDialog != null) {
                this.pDialog.ForceClose();
            }
        }

        /// <summary>
        /// ダイアログのキャンセル時処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnProgressDialogCanceled(object sender, EventArgs e) {
            // 処理の中止
            this.isCanceled = true;
            // The flag is set before Cancel so that the completion path sees it. Completion is
            // then reported at once instead of waiting for the transformer.
            EquirectangularTransform2.SharedInstance().Cancel();
            // コールバック
            this.OnEquirectangularTransform2Complete(false);
        }

        #endregion

        #region メッセージ表示

        /// <summary>
        /// SaveFileDialog表示
        /// </summary>
        /// <returns></returns>
        private bool ShowFileSaveDialog() {
            // ファイルネームの決定
            string initialFileName = "";

            // The save dialog starts with an empty file name and uses mp4 as its default
            // extension.
            string extensionName = "mp4";
            var dialog = new Microsoft.Win32.SaveFileDialog {
                Title = Languages.ScreenCaptureSaveDialogMessage,
                FileName = initialFileName,
                DefaultExt = extensionName,
                Filter = "Video Files(.mp4) | *.mp4"
            };

            // Show save file dialog box
            var result = dialog.ShowDialog();

            // Process save file dialog box results
            this.ExportFilePath = result == true ? dialog.FileName : null;
            // ExportFilePath holds a path only after the user confirms. The caller goes on to
            // write the file only when this returns true.
            return (result == true) && (this.ExportFilePath != null);
        }

        /// <summary>
        /// エラーメッセージを表示する
        /// </summary>
        /// <param name="message"></param>
        private void DisplayErrorMessage(string message) {
            Window owner = System.Windows.Window.GetWindow(this.AssociatedObject);
            // The box has an empty title and the error icon, and it is owned by the associated
            // element's window.
            MessageBox.Show(owner, message, string.Empty,
                MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// 通知メッセージを表示する
        /// </summary>
        /// <param name="message"></param>
        private void DisplayInfoMessage(string message) {
            Window owner = System.Windows.Window.GetWindow(this.AssociatedObject);

            // The message box is used for the completion notice, with the information icon and an
            // empty title.
            MessageBox.Show(owner, message, string.Empty,
                MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// /tmp/dir内の一時ファイルを削除
        /// </summary>
        private void DeleteTmpFiles() {
            // 一時ファイルディレクトリの参照
            DirectoryInfo di = new DirectoryInfo(FilePathUtil.GetTmpDirectoryPath());
            // Deletes every top-level file in the temporary directory, not only this run's output,
            // and leaves subdirectories in place. A failure on one file is swallowed, so the
            // remaining files are still tried.
            foreach (FileInfo fi in di.GetFiles()) {
                try {
                    // 一時ファイル削除
                    fi.Delete();
                } catch (Exception) {
                    // ファイルが存在しないなどなら放置
                }
            }
        }

        #endregion
    }
}
