/*
 * Carries a file-reading failure message together with the exception that caused it.
 */
namespace QuaroTia.Common.Exceptions {
    using System;

    /// <summary>
    /// ファイル読み込みの例外
    /// </summary>
    public class FileException : Exception {
        public FileException(string message, Exception innerException) : base(message, innerException) {
        }
    }
}
