/*
 * Builds paths for temporary files under the roaming ApplicationData folder and creates the folder
 * on demand, so callers need not create it.
 */
namespace QuaroTia.Common {
    using System;
    using System.IO;

    /// <summary>
    /// 一時ファイルのパスのユーティリティ
    /// </summary>
    public static class FilePathUtil {
        /// <summary>
        /// ApplicationData/QuaroTia/tmp (無ければ作成する)
        /// </summary>
        public static string GetTmpDirectoryPath() {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "QuaroTia", "tmp");
            // CreateDirectory does nothing when the folder already exists, so repeated calls are
            // harmless.
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// 一時フォルダ内の新しい.mp4のパス
        /// </summary>
        public static string GetTmpFilePath() {
            // A GUID in "N" format, 32 hex digits without dashes, gives each file a distinct name.
            return Path.Combine(GetTmpDirectoryPath(), Guid.NewGuid().ToString("N") + ".mp4");
        }
    }
}
