/*
 * Describes a file or folder selection request as bindable dependency properties for whoever shows
 * the dialog. The outcome travels back in ResultPath. ResultPath is a plain property, so it cannot
 * be a binding target and is not copied when WPF clones the message. InvokeCallback then passes
 * the whole message to CallbackCommand, so the receiver reads the result from that parameter.
 */
namespace QuaroTia.Common.Messages {
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// ファイル(フォルダ)選択ダイアログのメッセージ
    /// </summary>
    public class OpenFileDialogMessage : Freezable {
        /// <summary>
        /// None of these registrations gives a default, so the strings start as null and IsFolder
        /// starts as false.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(OpenFileDialogMessage), new PropertyMetadata());
        public static readonly DependencyProperty FilterProperty =
            DependencyProperty.Register("Filter", typeof(string), typeof(OpenFileDialogMessage), new PropertyMetadata());
        public static readonly DependencyProperty InitialDirectoryProperty =
            DependencyProperty.Register("InitialDirectory", typeof(string), typeof(OpenFileDialogMessage), new PropertyMetadata());
        /// <summary>
        /// Selects between folder selection and file selection; with no default given, a request
        /// means a file until this is set.
        /// </summary>
        public static readonly DependencyProperty IsFolderProperty =
            DependencyProperty.Register("IsFolder", typeof(bool), typeof(OpenFileDialogMessage), new PropertyMetadata());
        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description", typeof(string), typeof(OpenFileDialogMessage), new PropertyMetadata());
        public static readonly DependencyProperty CallbackCommandProperty =
            DependencyProperty.Register("CallbackCommand", typeof(ICommand), typeof(OpenFileDialogMessage), new PropertyMetadata());

        public string Title {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Filter {
            get { return (string)GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }

        public string InitialDirectory {
            get { return (string)GetValue(InitialDirectoryProperty); }
            set { SetValue(InitialDirectoryProperty, value); }
        }

        public bool IsFolder {
            get { return (bool)GetValue(IsFolderProperty); }
            set { SetValue(IsFolderProperty, value); }
        }

        public string Description {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        /// <summary>
        /// 選択結果のパス(キャンセル時はnull)
        /// </summary>
        public string ResultPath { get; set; }

        public ICommand CallbackCommand {
            get { return (ICommand)GetValue(CallbackCommandProperty); }
            set { SetValue(CallbackCommandProperty, value); }
        }

        /// <summary>
        /// このメッセージを引数にコールバックを実行する
        /// </summary>
        public void InvokeCallback() {
            // A missing command makes this a no-op. CanExecute is asked with the message itself; a
            // DelegateCommand always answers true.
            if (CallbackCommand != null && CallbackCommand.CanExecute(this)) {
                // The command receives this same object, so a
                // DelegateCommand<OpenFileDialogMessage> gets it back typed and can read
                // ResultPath from it.
                CallbackCommand.Execute(this);
            }
        }

        /// <summary>
        /// Clone and freeze copies are built from this, so returning the concrete type keeps the
        /// copied properties on the right class.
        /// </summary>
        protected override Freezable CreateInstanceCore() {
            return new OpenFileDialogMessage();
        }
    }
}
