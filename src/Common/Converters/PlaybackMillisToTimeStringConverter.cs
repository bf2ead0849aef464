namespace QuaroTia.Common.Converters {
    using System;
    using System.Windows.Data;

    /// <summary>
    /// 再生時間(ミリ秒)を表示文字列に変換
    /// </summary>
    class PlaybackMillisToTimeStringConverter : IValueConverter {
        /// <summary>
        /// 変換
        /// </summary>
        /// <param name="value">値</param>
        /// <param name="targetType">変換するターゲット型</param>
        /// <param name="parameter">パラメータ(未使用)</param>
        /// <param name="culture">カルチャ情報(未使用)</param>
        /// <returns>変換された値</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // A file without a duration, such as a picture, shows the default time string.
            if (!(value is long)) {
                return ResourceUtil.GetLanguagesResource("DefaultTimeString");
            }

            // For example, 3,723,000 ms becomes 01:02:03, the same form as the total time.
            TimeSpan playbackSpan = new TimeSpan((long)value * TimeSpan.TicksPerMillisecond);
            return playbackSpan.ToString(@"hh\:mm\:ss");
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
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
