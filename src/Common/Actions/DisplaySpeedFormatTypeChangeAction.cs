/*
 * Turns a click on a speed unit menu item into a saved user setting by comparing the item's header
 * with the localized km/h and mph menu strings.
 */
namespace QuaroTia.Common.Actions {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interactivity;

    using QuaroTia.Player;
    using QuaroTia.Properties;

    /// <summary>
    /// 表示速度フォーマットを変更するアクションクラス
    /// </summary>
    class DisplaySpeedFormatTypeChangeAction : TriggerAction<DependencyObject> {
        /// <summary>
        /// アクションが起動した際に実行される処理
        /// </summary>
        /// <param name="parameter"></param>
        protected override void Invoke(object parameter) {
            // The casts require a RoutedEventArgs from a MenuItem with a string header. Other
            // parameters throw before any setting changes.
            var targetObject = (RoutedEventArgs)parameter;
            var menuItem = (MenuItem)targetObject.OriginalSource;
            var header = (string)menuItem.Header;

            DisplaySpeedFormatType selectedType = DisplaySpeedFormatType.Unknown;
            if (header == Languages.MenuDisplaySpeedFormatKph) {
                selectedType = DisplaySpeedFormatType.DisplaySpeedFormatKph;
            } else if (header == Languages.MenuDisplaySpeedFormatMph) {
                selectedType = DisplaySpeedFormatType.DisplaySpeedFormatMph;
            } else {
                // A header that matches neither menu string saves nothing, so Unknown is never
                // stored.
                return;
            }

            UserSettings.SetDisplaySpeedFormat(selectedType);
        }
    }
}
