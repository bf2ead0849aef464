/*
 * Names the two Exif value-type codes compared with PropertyItem.Type.
 */
namespace QuaroTia.Common {
    /// <summary>
    /// Exifの値の型(PropertyItem.Type)
    /// </summary>
    public enum ExifValueType {
        ASCII = 2,
        Rational = 5,
    }
}
