namespace QuaroTia.Common {
    /// <summary>
    /// ファイルの種別
    /// ビデオ、静止画の区分け
    /// </summary>
    public enum FileType {
        /// <summary>
        /// NONE is -1, outside the valid media kinds.
        /// </summary>
        NONE = -1,
        MOVIE = 0,
        PICTURE = 1,
    }
}
