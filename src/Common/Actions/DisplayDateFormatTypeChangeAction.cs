/*
 * Turns a click on a date format menu item into a saved user setting by comparing the item's
 * header text with the localized menu strings.
 */
namespace QuaroTia.Common.Actions {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interactivity;

    using QuaroTia.Player;
    using QuaroTia.Properties;

    /// <summary>
    /// 表示日付フォーマットを変更するアクションクラス
    /// </summary>
    class DisplayDateFormatTypeChangeAction : TriggerAction<DependencyObject> {
        /// <summary>
        /// アクションが起動した際に実行される処理
        /// </summary>
        /// <param name="parameter"></param>
        protected override void Invoke(object parameter) {
            // The casts require a RoutedEventArgs whose OriginalSource is a MenuItem with a string
            // header, and a parameter of any other type throws.
            var targetObject = (RoutedEventArgs)parameter;
            var menuItem = (MenuItem)targetObject.OriginalSource;
            var header = (string)menuItem.Header;

            DisplayDateFormatType selectedType = DisplayDateFormatType.Unknown;
            if (header == Languages.MenuDisplayDateFormatYmd) {
                selectedType = DisplayDateFormatType.DisplayDateFormatYmd;
            } else if (header == Languages.MenuDisplayDateFormatMdy) {
                selectedType = DisplayDateFormatType.DisplayDateFormatMdy;
            } else {
                // A header that matches neither string leaves the setting unchanged, so Unknown is
                // never saved.
                return;
            }

            UserSettings.SetDisplayDateFormat(selectedType);
        }

    }
}
