/*
 * Carries a database-operation failure message together with the exception that caused it.
 */
namespace QuaroTia.Common.Exceptions {
    using System;

    /// <summary>
    /// データベース操作の例外
    /// </summary>
    public class DBException : Exception {
        public DBException(string message, Exception innerException) : base(message, innerException) {
        }
    }
}
