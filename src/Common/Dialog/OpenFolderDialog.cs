/*
 * Wraps the Windows Forms folder browser. Callers set the description and the new-folder button,
 * then read SelectedPath after ShowDialog returns true. The tree's root follows the stored user
 * setting, and the native dialog is disposed after each call.
 */
namespace QuaroTia.Common.Dialog {
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// フォルダ選択ダイアログ
    /// </summary>
    public class OpenFolderDialog {
        public string Description { get; set; }
        public bool ShowNewFolderButton { get; set; }
        public string SelectedPath { get; set; }

        /// <summary>
        /// フォルダが選択された時true
        /// </summary>
        public bool? ShowDialog() {
            using (var dialog = new FolderBrowserDialog()) {
                dialog.Description = this.Description;
                dialog.ShowNewFolderButton = this.ShowNewFolderButton;
                // The tree starts at the root chosen in the Display menu.
                dialog.RootFolder = (UserSettings.GetRootFolderShowFlg() == (int)DisplayRootFolder.MYCOMPUTER)
                    ? Environment.SpecialFolder.MyComputer
                    : Environment.SpecialFolder.Desktop;
                // Cancel, or any result other than OK, returns false and leaves SelectedPath
                // unchanged.
                if (dialog.ShowDialog() != DialogResult.OK) {
                    return false;
                }
                this.SelectedPath = dialog.SelectedPath;
                return true;
            }
        }
    }
}
