/*
 * Recording kinds for a clip, with NONE as -1 for none.
 */
namespace QuaroTia.Common {
    /// <summary>
    /// 360度動画の記録方式
    /// </summary>
    public enum RecType {
        NONE = -1,
        GENERAL = 0,
        CRASH = 1,
        PARKING = 2,
        MANUAL = 3,
    }
}
