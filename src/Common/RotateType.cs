namespace QuaroTia.Common
{
    /// <summary>
    /// 画像の回転角度
    /// </summary>
    public enum RotateType
    {
        //回転なし
        Rotate0 = 1,
        //90°回転（時計回り）
        Rotate90 = 6,
        //180°回転
        Rotate180 = 3,
        //90°回転（反時計回り）
        Rotate270 = 8,
    }
}
