namespace QuaroTia.Common.Converters {
    using System;
    using System.Linq;
    using System.Windows.Data;

    using QuaroTia.Models.DataBase;
    using QuaroTia.Properties;


    /// <summary>
    /// ファイルデータのリストから再生時間の合算値を表示文字列に変換
    /// </summary>
    class FileDataListToTotalPlaybackMillisStringConverter : IValueConverter {

        /// <summary>
        /// 変換
        /// </summary>
        /// <param name="value">値</param>
        /// <param name="targetType">変換するターゲット型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <returns>変換された値</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // A value that is not an IList<object> shows the default time string rather than
            // 00:00:00.
            if (!(value is System.Collections.Generic.IList<object>)) {
                return ResourceUtil.GetLanguagesResource("DefaultTimeString");
            }
            System.Collections.Generic.IList<object> list = (System.Collections.Generic.IList<object>)value;

            // This stays true unless a movie entry is found, so a list of only pictures or only
            // non-FileData items shows the default string.
            bool nullResult = true;
            long? totalPlaybackMillisOfMoved =
                list.Select((object obj) => {
                    if (obj is FileData) {
                        FileData filedata = (FileData)obj;
                        if (filedata.FileType == (int)FileType.MOVIE) {
                            nullResult = false;
                        }
                        // Durations of every FileData are added, including non-movie ones; Sum
                        // over nullable longs skips nulls and returns 0 if all are null.
                        return filedata.PlaybackDurationMillis;
                    }
                    return null;
                }).Sum();
            if (nullResult) {
                return ResourceUtil.GetLanguagesResource("DefaultTimeString");
            }

            // For example, 3,723,000 ms becomes 01:02:03. The hours are counted in full, so 25
            // hours become 25:00:00 rather than wrapping at a day.
            TimeSpan sumPlaybackSpan = new TimeSpan(totalPlaybackMillisOfMoved.Value * TimeSpan.TicksPerMillisecond);
            return ((long)sumPlaybackSpan.TotalHours).ToString("00") + sumPlaybackSpan.ToString(@"\:mm\:ss");
        }

        /// <summary>
        /// 逆変換は不要(例外を投げる)
        /// </summary>
        /// <param name="value">値</param>
        /// <param name="targetType">変換前の型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <exception cref="NotSupportedException"><para>逆変換不要</para></exception>
        /// <returns>変換された値</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
