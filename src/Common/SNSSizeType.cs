/*
 * Transcode sizes: SizeHD gives 1920x960 and Size4K gives 3840x1920 in SNSUploadAction.
 */
namespace QuaroTia.Common {
    /// <summary>
    /// SNS定義：トランスコードのサイズ設定
    /// </summary>
    public enum SNSSizeType {
        SizeHD = 1,
        Size4K = 2,
    }
}
