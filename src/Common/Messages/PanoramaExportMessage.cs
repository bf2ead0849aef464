/*
 * Carries the inputs of a panorama export (source file paths, gamma and rotation angle) as
 * dependency properties, so XAML can bind them and clones keep them.
 */
namespace QuaroTia.Common.Messages {
    using System.Windows;

    /// <summary>
    /// パノラマ書き出しのメッセージ
    /// </summary>
    public class PanoramaExportMessage : Freezable {
        public static readonly DependencyProperty InputFilePathsProperty =
            DependencyProperty.Register("InputFilePaths", typeof(string[]), typeof(PanoramaExportMessage), new PropertyMetadata());
        /// <summary>
        /// With no default in the metadata, InputGamma reads 0 until it is set.
        /// </summary>
        public static readonly DependencyProperty InputGammaProperty =
            DependencyProperty.Register("InputGamma", typeof(int), typeof(PanoramaExportMessage), new PropertyMetadata());
        /// <summary>
        /// InputRotateAngle likewise reads 0 until set. It has the same float type as the
        /// rotateAngle parameter of DActionEncoder.Start, just as InputGamma matches the int gamma
        /// parameter.
        /// </summary>
        public static readonly DependencyProperty InputRotateAngleProperty =
            DependencyProperty.Register("InputRotateAngle", typeof(float), typeof(PanoramaExportMessage), new PropertyMetadata());

        public string[] InputFilePaths {
            get { return (string[])GetValue(InputFilePathsProperty); }
            set { SetValue(InputFilePathsProperty, value); }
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
            return new PanoramaExportMessage();
        }
    }
}
