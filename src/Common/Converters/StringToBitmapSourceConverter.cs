/*
 * Turns a resource name into a WPF image. It fetches a System.Drawing bitmap through ResourceUtil,
 * re-encodes it into a memory stream and decodes that stream with BitmapFrame. A null or empty
 * name, or any failure, gives null.
 */
namespace QuaroTia.Common.Converters {
    using System;
    using System.Drawing;
    using System.IO;
    using System.Windows.Data;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// 文字列をBitmapSourceに変換
    /// </summary>
    class StringToBitmapSourceConverter : IValueConverter {
        /// <summary>
        /// 変換
        /// </summary>
        /// <param name="value">値</param>
        /// <param name="targetType">変換するターゲット型</param>
        /// <param name="parameter">パラメータ(未使用)</param>
        /// <param name="culture">カルチャ情報(未使用)</param>
        /// <returns>変換された値</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            var name = value as string;
            if ((name == null) || (name.Length == 0)) {
                return null;
            }

            try {
                // The cast requires the named resource to be a Bitmap. Any other type throws and
                // is caught below.
                Bitmap bitmap = (Bitmap)ResourceUtil.GetResourcesResource(name);

                // Imageをメモリ上に展開
                using (var outputStream = new MemoryStream()) {
                    // Saving in the bitmap's own RawFormat keeps its encoding. Rewinding to the
                    // start lets the decoder read from the first byte.
                    bitmap.Save(outputStream, bitmap.RawFormat);
                    outputStream.Seek(0, SeekOrigin.Begin);
                    // OnLoad decodes the whole image now, so the frame stays usable after the
                    // using block disposes the stream.
                    return BitmapFrame.Create(outputStream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                }
            } catch (Exception) {
                // A missing resource, a wrong type or a decode error all become null, so the bound
                // image shows nothing instead of failing the binding.
                return null;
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
