/*
 * Names the Exif and GPS tag numbers that image metadata is matched against through
 * PropertyItem.Id.
 */
namespace QuaroTia.Common {
    /// <summary>
    /// Exifのタグ番号(PropertyItem.Id)
    /// </summary>
    public enum ExifPropertyTagId {
        GPSLatitudeRef = 0x0001,
        GPSLatitude = 0x0002,
        GPSLongitudeRef = 0x0003,
        GPSLongitude = 0x0004,
        GPSTimeStamp = 0x0007,
        GPSSpeed = 0x000D,
        GPSDateStamp = 0x001D,
        ImageDescription = 0x010E,
        DateTime = 0x0132,
        MakerNote = 0x927C,
    }
}
