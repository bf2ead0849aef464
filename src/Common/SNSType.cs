namespace QuaroTia.Common {
    /// <summary>
    /// SNS定義
    /// </summary>
    public enum SNSType {
        /// <summary>
        /// Only YOUTUBE is produced from the upload message's numeric value 2.
        /// </summary>
        FACEBOOK,
        YOUTUBE,
        NONE
    }
}
