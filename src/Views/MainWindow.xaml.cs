using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

using QuaroTia.Common;
using QuaroTia.Models.DataBase;
using QuaroTia.Player;
using QuaroTia.Properties;
using QuaroTia.ViewModels;

namespace QuaroTia.Views
{
    /// <summary>
    /// メインウィンドウ
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            // The wide width leaves room for the phase 2 controls.
            Width = Settings.Default.EnablePhase2Controls
                ? Settings.Default.MainWindowWidthWide
                : Settings.Default.MainWindowWidthNarrow;
            Height = Settings.Default.MainWindowHeight;

            // The ItemCollection keeps the grouping when ItemsSource is replaced, so it is added
            // once here.
            FileListBox.Items.GroupDescriptions.Add(new PropertyGroupDescription("RNONumber"));

            // The DataContext is created by the XAML, so it exists after InitializeComponent.
            var vm = (MainWindowViewModel)DataContext;
            vm.OnDeleteFileShortCut += ViewModel_OnDeleteFileShortCut;
            vm.OnDisplayDateFormatChanged += ViewModel_OnDisplayDateFormatChanged;
            vm.OnDisplaySpeedFormatChanged += ViewModel_OnDisplaySpeedFormatChanged;
        }       // constructor

        private void DeleteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            DeleteSelectedFiles();
        }       // 削除メニュー

        private void ViewModel_OnDeleteFileShortCut(object sender, EventArgs e)
        {
            DeleteSelectedFiles();
        }       // 削除ショートカット

        /// <summary>
        /// Deletes the files selected in the list after the user confirms. Nothing is asked when
        /// no file is selected.
        /// </summary>
        private void DeleteSelectedFiles()
        {
            if (FileListBox.SelectedItems.Count == 0)
                return;
            if (MessageBox.Show(this, Languages.ConfirmDeleteMessage, Languages.AppName,
                MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;
            var vm = (MainWindowViewModel)DataContext;
            vm.DeleteFiles(FileListBox.SelectedItems.Cast<FileData>().ToList());
        }       // 選択ファイル削除

        /// <summary>
        /// The player reads the formats only when it is created, so a change is handed to it
        /// here. The shared instance is used because the player view model holds the player only
        /// while a file is open.
        /// </summary>
        private void ViewModel_OnDisplayDateFormatChanged(object sender, EventArgs e)
        {
            DActionPlayer.SharedInstance().UpdateDisplayDateFormatSettings(UserSettings.GetDisplayDateFormat());
        }       // 表示日付書式変更

        private void ViewModel_OnDisplaySpeedFormatChanged(object sender, EventArgs e)
        {
            DActionPlayer.SharedInstance().UpdateDisplaySpeedFormatSettings(UserSettings.GetDisplaySpeedFormat());
        }       // 表示速度単位変更
    }
}
