namespace QuaroTia.Common.Converters {
    using System;
    using System.IO;
    using System.Windows.Data;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// 画像ファイルのバイト列(サムネイル)をBitmapSourceに変換
    /// </summary>
    class ImageBytesToBitmapSourceConverter : IValueConverter {
        /// <summary>
        /// 変換
        /// </summary>
        /// <param name="value">値</param>
        /// <param name="targetType">変換するターゲット型</param>
        /// <param name="parameter">パラメータ(未使用)</param>
        /// <param name="culture">カルチャ情報(未使用)</param>
        /// <returns>変換された値</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            var bytes = value as byte[];
            // A file without a thumbnail shows no image.
            if (bytes == null) {
                return null;
            }

            // The stored bytes are an encoded image, so WPF decodes them directly. OnLoad decodes
            // the whole image now, so the frame still works after the stream is disposed.
            using (var stream = new MemoryStream(bytes)) {
                return BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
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
