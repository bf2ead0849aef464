/*
 * Opens a URL from an OpenBrowserMessage. The message comes from the Message property when that is
 * set, and from the trigger parameter otherwise.
 */
namespace QuaroTia.Common.Actions {
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Interactivity;
    using System.Windows.Markup;

    using QuaroTia.Common.Messages;

    /// <summary>
    /// ブラウザを起動するアクションクラス
    /// </summary>
    [ContentProperty("Message")]
    class OpenBrowserAction : TriggerAction<DependencyObject> {
        /// <summary>
        /// ブラウザを開くメッセージ
        /// </summary>
        public OpenBrowserMessage Message {
            get {
                return (OpenBrowserMessage)GetValue(MessageProperty);
            }
            set {
                SetValue(MessageProperty, value);
            }
        }
        /// <summary>
        /// ブラウザを開くメッセージ依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(OpenBrowserMessage), typeof(OpenBrowserAction), new PropertyMetadata());

        /// <summary>
        /// アクションが起動した際に実行される処理
        /// </summary>
        /// <param name="parameter"></param>
        protected override void Invoke(object parameter) {
            var message = parameter as OpenBrowserMessage;

            // A Message set on the action, for example in XAML, takes precedence over the
            // trigger's parameter.
            if (this.Message != null) {
                message = this.Message;
            }

            // A null message or an empty URL does nothing. Process.Start with a bare string hands
            // it to the shell, which opens it in the default handler, for example the default
            // browser for an http address.
            if ((message != null) && !string.IsNullOrEmpty(message.UrlString)) {
                Process.Start(message.UrlString);
            }
        }
    }
}
