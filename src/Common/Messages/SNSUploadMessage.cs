namespace QuaroTia.Common.Messages {
    using System.Windows;

    /// <summary>
    /// SNSアップロードのメッセージ。It carries the same input as the panorama export.
    /// </summary>
    public class SNSUploadMessage : PanoramaExportMessage {
        public static readonly DependencyProperty SNSTypeProperty =
            DependencyProperty.Register("SNSType", typeof(int), typeof(SNSUploadMessage), new PropertyMetadata());

        /// <summary>
        /// 2がYouTube
        /// </summary>
        public int SNSType {
            get { return (int)GetValue(SNSTypeProperty); }
            set { SetValue(SNSTypeProperty, value); }
        }

        protected override Freezable CreateInstanceCore() {
            return new SNSUploadMessage();
        }
    }
}
