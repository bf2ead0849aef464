/*
 * Maps the header of the clicked menu item to a root folder choice and saves that choice as an
 * integer user setting.
 */
namespace QuaroTia.Common.Actions {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interactivity;

    using QuaroTia.Properties;

    /// <summary>
    /// フォルダ表示の基点を変更するアクションクラス
    /// </summary>
    class DisplayRootFolderChange : TriggerAction<DependencyObject> {
        /// <summary>
        /// アクションが起動した際に実行される処理
        /// </summary>
        /// <param name="parameter"></param>
        protected override void Invoke(object parameter) {
            // The trigger must pass a RoutedEventArgs whose OriginalSource is a MenuItem with a
            // string header, or a cast throws.
            var targetObject = (RoutedEventArgs)parameter;
            var menuItem = (MenuItem)targetObject.OriginalSource;
            var header = (string)menuItem.Header;

            DisplayRootFolder type = DisplayRootFolder.NONE;
            if (header == Languages.MenuDisplayRootFolderDesktop) {
                type = DisplayRootFolder.DESKTOP;
            } else if (header == Languages.MenuDisplayRootFolderMyComputer) {
                type = DisplayRootFolder.MYCOMPUTER;
            } else {
                return;
            }
            // The enum is saved as its integer value. Because an unmatched header returns earlier,
            // NONE is never stored.
            UserSettings.SetRootFolderShowFlg((int)type);
        }
    }
}
