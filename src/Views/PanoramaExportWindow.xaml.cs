/*
 * Shows the panorama export settings with a new view model as its DataContext. OK sets
 * DialogResult to true, which closes the modal dialog.
 */
using System.Windows;
using QuaroTia.ViewModels;

namespace QuaroTia.Views
{
    /// <summary>
    /// パノラマ書き出し設定ダイアログ。PanoramaExportActionが結果をDataContextから読み取る
    /// </summary>
    public partial class PanoramaExportWindow : Window
    {
        public PanoramaExportWindow()
        {
            InitializeComponent();
            DataContext = new PanoramaExportWindowViewModel();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }       // OK
    }
}
