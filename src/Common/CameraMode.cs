/*
 * Camera recording modes, with NONE as -1 meaning no mode.
 */
namespace QuaroTia.Common {
    /// <summary>
    /// カメラのRECモード
    /// </summary>
    public enum CameraMode {
        NONE = -1,
        DRIVE = 0,
        PARKING = 1,
        ACTION = 2,
        CIRCUIT = 3,
    }
}
