/*
 * Builds the icon image for a recording category from a multi-binding of file type, recording type
 * and camera mode. An optional fourth bool selects the highlighted _ON variant. The three values
 * may arrive as the enums themselves or as ints that are defined members of those enums, and
 * anything else yields null. The icon name is chosen from the combination and loaded as a pack URI
 * from the application's Resources folder.
 */
namespace QuaroTia.Common.Converters {
    using System;
    using System.Linq;
    using System.Windows.Data;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// 録画カテゴリのアイコンを生成
    /// </summary>
    class CategoryIconBitmapSourceConverter : IMultiValueConverter {

        /// <summary>
        /// 変換
        /// </summary>
        /// <param name="values">値</param>
        /// <param name="targetType">変換するターゲット型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <returns></returns>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // Valueの要素数が取得できない時や要素数に過不足があるとき
            if ((values == null) ||
                ((values.Count() != 3) && (values.Count() != 4))) {
                // Only three or four values are accepted. For example, two or five values return
                // null, and so does a null array.
                return null;
            }

            // Both accepted branches assign all three variables and the final else returns, so the
            // variables are definitely set below.
            FileType fileType;
            RecType recType;
            CameraMode cameraMode;
            // Valueが列挙型か数値型か判定
            if ((values[0] is FileType) &&
                (values[1] is RecType) &&
                (values[2] is CameraMode)) {
                // 列挙型の時
                fileType = (FileType)values[0];
                recType = (RecType)values[1];
                cameraMode = (CameraMode)values[2];
            } else if ((values[0] is int) &&
                 (values[1] is int) &&
                 (values[2] is int) &&
                 Enum.IsDefined(typeof(FileType), values[0]) &&
                 Enum.IsDefined(typeof(RecType), values[1]) &&
                 Enum.IsDefined(typeof(CameraMode), values[2])) {
                // 数値型の時
                fileType = (FileType)values[0];
                // Ints pass only when Enum.IsDefined confirms that each is a named member. For
                // example, an int that is not in FileType falls through to the null return.
                recType = (RecType)values[1];
                cameraMode = (CameraMode)values[2];
            } else {
                return null;
            }

            // A missing or non-bool fourth value keeps the plain variant. True appends _ON, so
            // Crash becomes Crash_ON.png.
            bool isVisibleName = false;
            if ((values.Count() == 4) && (values[3] is bool)) {
                isVisibleName = (bool)values[3];
            }

            string stateSuffix = (true == isVisibleName) ? "_ON" : string.Empty;

            // アイコンファイル名作成
            if ((fileType == FileType.NONE) && (recType == RecType.NONE)) {
                // モード選択アイコン
                return new BitmapImage(new Uri("pack://application:,,,/QuaroTia;component/Resources/All" + stateSuffix + ".png"));
            } else if (fileType == FileType.MOVIE) {
                // 録画データアイコン
                switch (recType) {
                    // For movies, GENERAL and CRASH depend on the camera mode: PARKING picks
                    // Parking or ParkingCrash, and any other mode picks General or Crash.
                    case RecType.GENERAL: // 通常録画
                        if (cameraMode == CameraMode.PARKING) {
                            return new BitmapImage(new Uri("pack://application:,,,/QuaroTia;component/Resources/Parking" + stateSuffix + ".png"));
                        } else {
                            return new BitmapImage(new Uri("pack://application:,,,/QuaroTia;component/Resources/General" + stateSuffix + ".png"));
                        }
                    case RecType.CRASH: // 衝撃録画
                        if (cameraMode == CameraMode.PARKING) {
                            return new BitmapImage(new Uri("pack://application:,,,/QuaroTia;component/Resources/ParkingCrash" + stateSuffix + ".png"));
                        } else {
                            return new BitmapImage(new Uri("pack://application:,,,/QuaroTia;component/Resources/Crash" + stateSuffix + ".png"));
                        }
                    // Manual recordings use a single icon whatever the camera mode.
                    case RecType.MANUAL: // マニュアル録画
                        return new BitmapImage(new Uri("pack://application:,,,/QuaroTia;component/Resources/Manual" + stateSuffix + ".png"));
                    // Any other recording type leaves the switch and reaches the final null
                    // return.
                    default:
                        break;
                }
            } else if (fileType == FileType.PICTURE) {
                // 静止画像ファイルアイコン
                return new BitmapImage(new Uri("pack://application:,,,/QuaroTia;component/Resources/Picture" + stateSuffix + ".png"));
            }

            // Null is returned for a movie with an unhandled recording type, or for a file type
            // other than MOVIE or PICTURE unless both types are NONE.
            return null;
        }

        /// <summary>
        /// 逆変換は不要(例外を投げる)
        /// </summary>
        /// <param name="value">値</param>
        /// <param name="targetTypes">変換前の型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャ情報</param>
        /// <exception cref="NotSupportedException"><para>逆変換不要</para></exception>
        /// <returns>変換された値</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
            // Only one-way bindings are supported, and any attempt to write back throws.
            throw new NotSupportedException();
        }

    }
}
