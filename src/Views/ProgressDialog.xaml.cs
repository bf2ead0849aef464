using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace QuaroTia.Views
{
    /// <summary>
    /// 進捗ダイアログ
    /// </summary>
    public partial class ProgressDialog : Window
    {
        /// <summary>
        /// キャンセルボタンが押された
        /// </summary>
        public event EventHandler ProgressDialogCanceled;

        private CancellationTokenSource cTokenSource;
        private bool isForceClosing = false;

        public ProgressDialog()
        {
            InitializeComponent();
        }

        public string Message
        {
            get { return MessageText.Text; }
            set { MessageText.Text = value; }
        }

        public bool IsIndeterminate
        {
            get { return ProgressBar.IsIndeterminate; }
            set { ProgressBar.IsIndeterminate = value; }
        }

        public bool IsCancelable
        {
            get { return CancelButton.Visibility == Visibility.Visible; }
            set { CancelButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public double Minimum
        {
            get { return ProgressBar.Minimum; }
            set { ProgressBar.Minimum = value; }
        }

        public double Maximum
        {
            get { return ProgressBar.Maximum; }
            set { ProgressBar.Maximum = value; }
        }

        /// <summary>
        /// Progress may be reported from a worker or native thread, so the bar is updated through
        /// the dispatcher.
        /// </summary>
        public double Value
        {
            get { return ProgressBar.Value; }
            set { Dispatcher.BeginInvoke(new Action(() => ProgressBar.Value = value)); }
        }

        /// <summary>
        /// 処理中に処理外で発生した例外
        /// </summary>
        public Exception Exception { get; private set; }

        /// <summary>
        /// 処理をワーカースレッドで実行し、終了するまでモーダル表示する。
        /// DialogResult is true when the action completed and false when it was cancelled or
        /// failed; an exception other than a cancellation is kept in Exception.
        /// </summary>
        public bool? ShowDialogWithProgressAction(Action<CancellationToken> action)
        {
            this.cTokenSource = new CancellationTokenSource();
            this.Loaded += async (sender, e) =>
            {
                bool completed = false;
                try
                {
                    await Task.Run(() => action(this.cTokenSource.Token));
                    completed = true;
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    this.Exception = ex;
                }
                this.isForceClosing = true;
                this.DialogResult = completed;
            };
            return ShowDialog();
        }

        /// <summary>
        /// キャンセル可否によらず閉じる
        /// </summary>
        public void ForceClose()
        {
            this.isForceClosing = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.CancelButton.IsEnabled = false;
            this.cTokenSource?.Cancel();
            ProgressDialogCanceled?.Invoke(this, EventArgs.Empty);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Only the owner closes the dialog; the close box does nothing while work runs.
            if (!this.isForceClosing)
            {
                e.Cancel = true;
            }
        }
    }
}
