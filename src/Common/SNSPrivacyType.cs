/*
 * Privacy choices numbered one to four; SNSUploadAction.StartUpload maps each one.
 */
namespace QuaroTia.Common {
    /// <summary>
    /// SNS定義：公開範囲
    /// </summary>
    public enum SNSPrivacyType {
        Public = 1,
        Private = 2,
        Unlisted = 3,
        FriendsOfFriend = 4
    }
}
