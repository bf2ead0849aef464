/*
 * A message object carrying the URL to open in a browser. Being a Freezable with a dependency
 * property, it can be declared and bound in XAML, and CreateInstanceCore lets WPF clone it.
 */
namespace QuaroTia.Common.Messages {
    using System.Windows;

    /// <summary>
    /// ブラウザを開くメッセージ
    /// </summary>
    public class OpenBrowserMessage : Freezable {
        public static readonly DependencyProperty UrlStringProperty =
            DependencyProperty.Register("UrlString", typeof(string), typeof(OpenBrowserMessage), new PropertyMetadata());

        public string UrlString {
            get { return (string)GetValue(UrlStringProperty); }
            set { SetValue(UrlStringProperty, value); }
        }

        protected override Freezable CreateInstanceCore() {
            return new OpenBrowserMessage();
        }
    }
}
