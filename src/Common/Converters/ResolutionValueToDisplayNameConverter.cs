namespace QuaroTia.Common.Converters {
    using System;
    using System.Windows.Data;

    using QuaroTia.Properties;

    /// <summary>
    /// ファイルの解像度を表示用文字列に変換
    /// </summary>
    class ResolutionValueToDisplayNameConverter : IValueConverter {
        /// <summary>
        /// 解像度：4K
        /// </summary>
        public const int RESOLUTION_4K_SIZE = 2880;
        /// <summary>
        /// 解像度：フルHD
        /// </summary>
        public const int RESOLUTION_FULL_HD_SIZE = 1440;

        /// <summary>
        /// 変換
        /// </summary>
        /// <param name="value">値</param>
        /// <param name="targetType">変換するターゲット型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <returns>変換された値</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // The width identifies the resolution, with 2880 as 4K and 1440 as Full HD. Any other
            // value or a non-int gives an empty string.
            if ((value is int) && ((int)value == RESOLUTION_4K_SIZE)) {
                return Languages.FileResoulution4K;
            } else if ((value is int) && ((int)value == RESOLUTION_FULL_HD_SIZE)) {
                return Languages.FileResolutionFullHD;
            } else {
                return "";
            }
        }
        /// <summary>
        /// 逆変換は不要(例外を投げる)
        /// </summary>
        /// <param name="value">値</param>
        /// <param name="targetType">変換前の型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <exception cref="NotImplementedException"><para>逆変換なし</para></exception>
        /// <returns>変換された値</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // Binding is one way only, so converting back is rejected.
            throw new NotImplementedException();
        }
    }
}
