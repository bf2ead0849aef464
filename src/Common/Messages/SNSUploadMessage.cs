namespace QuaroTia.Common.Messages {
    using System.Windows;

    /// <summary>
    /// SNSアップロードのメッセージ
    /// </summary>
    public class SNSUploadMessage : Freezable {
        public static readonly DependencyProperty InputFilePathsProperty =
            DependencyProperty.Register("InputFilePaths", typeof(string[]), typeof(SNSUploadMessage), new PropertyMetadata());
        public static readonly DependencyProperty SNSTypeProperty =
            DependencyProperty.Register("SNSType", typeof(int), typeof(SNSUploadMessage), new PropertyMetadata());
        public static readonly DependencyProperty InputGammaProperty =
            DependencyProperty.Register("InputGamma", typeof(int), typeof(SNSUploadMessage), new PropertyMetadata());
        public static readonly DependencyProperty InputRotateAngleProperty =
            DependencyProperty.Register("InputRotateAngle", typeof(float), typeof(SNSUploadMessage), new PropertyMetadata());

        public string[] InputFilePaths {
            get { return (string[])GetValue(InputFilePathsProperty); }
            set { SetValue(InputFilePathsProperty, value); }
        }

        /// <summary>
        /// 2がYouTube
        /// </summary>
        public int SNSType {
            get { return (int)GetValue(SNSTypeProperty); }
            set { SetValue(SNSTypeProperty, value); }
        }

        public int InputGamma {
            get { return (int)GetValue(InputGammaProperty); }
            set { SetValue(InputGammaProperty, value); }
        }

        public float InputRotateAngle {
            get { return (float)GetValue(InputRotateAngleProperty); }
            set { SetValue(InputRotateAngleProperty, value); }
        }

        protected override Freezable CreateInstanceCore() {
            return new SNSUploadMessage();
        }
    }
}
