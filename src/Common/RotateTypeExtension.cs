/*
 * Adds ToAngle to RotateType, mapping Rotate0, Rotate90, Rotate180 and Rotate270 to 0, 90, 180 and
 * 270 degrees as floats.
 */
namespace QuaroTia.Common {
    /// <summary>
    /// RotateTypeの拡張クラス。角度取得など、後付けの情報を列挙型に付加する。
    /// </summary>
    internal static class RotateTypeExtension {
        /// <summary>
        /// RotateTypeから回転角度への変換
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static float ToAngle(this RotateType type) {
            switch (type) {
                case RotateType.Rotate0:
                    return 0;
                case RotateType.Rotate90:
                    return 90;
                case RotateType.Rotate180:
                    return 180;
                case RotateType.Rotate270:
                    return 270;
            }
            // Any other value also gives 0, the same as Rotate0.
            return 0;
        }
    }
}
