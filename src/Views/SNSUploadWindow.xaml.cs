using System.Windows;
using QuaroTia.Common;
using QuaroTia.ViewModels;

namespace QuaroTia.Views
{
    /// <summary>
    /// SNSアップロード設定ダイアログ。SNSUploadActionが結果をDataContextから読み取る
    /// </summary>
    public partial class SNSUploadWindow : Window
    {
        /// <summary>
        /// Only YouTube is uploaded to, so the dialog is the same for every SNS type.
        /// </summary>
        public SNSUploadWindow(SNSType snsType)
        {
            InitializeComponent();
            DataContext = new SNSUploadWindowViewModel();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }       // OK
    }
}
