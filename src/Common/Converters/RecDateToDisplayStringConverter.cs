namespace QuaroTia.Common.Converters {
    using System;
    using System.Globalization;
    using System.Windows.Data;

    using QuaroTia.Player;

    /// <summary>
    /// 録画日時を表示日付書式の文字列に変換
    /// </summary>
    class RecDateToDisplayStringConverter : IValueConverter {
        /// <summary>
        /// 変換
        /// </summary>
        /// <param name="value">値</param>
        /// <param name="targetType">変換するターゲット型</param>
        /// <param name="parameter">パラメータ(未使用)</param>
        /// <param name="culture">カルチャ情報(未使用)</param>
        /// <returns>変換された値</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (!(value is DateTime)) {
                return "";
            }
            var recDate = (DateTime)value;

            // The stored setting is read on every conversion, so rebuilding the list redraws the
            // dates in the new format. For example, 5 Mar 2021 14:07:09 gives "03/05/2021
            // 14:07:09" for Mdy and "2021/03/05 14:07:09" otherwise.
            string format = "yyyy/MM/dd HH:mm:ss";
            if (UserSettings.GetDisplayDateFormat() == DisplayDateFormatType.DisplayDateFormatMdy) {
                format = "MM/dd/yyyy HH:mm:ss";
            }
            // The invariant culture keeps "/" as the separator whatever the system settings are.
            return recDate.ToString(format, CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// 逆変換は不要(例外を投げる)
        /// </summary>
        /// <param name="value">値</param>
        /// <param name="targetType">変換前の型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <exception cref="NotSupportedException"><para>逆変換なし</para></exception>
        /// <returns>変換された値</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
