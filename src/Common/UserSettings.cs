/*
 * Reads and writes persisted settings through Settings.Default and converts the enum settings to
 * and from the ints stored there. Each setter calls Save straight after assigning, so the change
 * is kept even if the application later stops abruptly. IsAppVersionChanged compares the stored
 * AppVersion with the running version, and SetAppVersionChangedFlg stores the running version,
 * after which the check returns false.
 */
namespace QuaroTia.Common {
    using System;

    using QuaroTia.Models.Repository;
    using QuaroTia.Player;
    using QuaroTia.Properties;

    /// <summary>
    /// ユーザー設定の読み書き。Each setter saves at once, so the value survives a restart.
    /// </summary>
    public static class UserSettings {
        public static string GetLastSelectedFolderPath() {
            return Settings.Default.LastSelectedFolderPath;
        }

        /// <summary>
        /// nullで消去する
        /// </summary>
        public static void SetLastSelectedFolderPath(string path) {
            Settings.Default.LastSelectedFolderPath = path;
            // Save writes every setting, not only this one, so any earlier unsaved assignment is
            // persisted here too.
            Settings.Default.Save();
        }

        public static DisplayDateFormatType GetDisplayDateFormat() {
            // The cast does not validate the stored int, so a number that matches no member gives
            // an unnamed enum value. RecDateToDisplayStringConverter treats any value other than
            // Mdy as the year-first format.
            return (DisplayDateFormatType)Settings.Default.DisplayDateFormatType;
        }

        public static void SetDisplayDateFormat(DisplayDateFormatType type) {
            Settings.Default.DisplayDateFormatType = (int)type;
            Settings.Default.Save();
        }

        public static DisplaySpeedFormatType GetDisplaySpeedFormat() {
            return (DisplaySpeedFormatType)Settings.Default.DisplaySpeedFormatType;
        }

        public static void SetDisplaySpeedFormat(DisplaySpeedFormatType type) {
            Settings.Default.DisplaySpeedFormatType = (int)type;
            Settings.Default.Save();
        }

        /// <summary>
        /// 0:Desktop 1:MyComputer (DisplayRootFolderの値)
        /// </summary>
        public static int GetRootFolderShowFlg() {
            // OpenFolderDialog compares this with DisplayRootFolder.MYCOMPUTER and uses Desktop
            // for any other number.
            return Settings.Default.RootFolderShowFlg;
        }

        public static void SetRootFolderShowFlg(int flg) {
            Settings.Default.RootFolderShowFlg = flg;
            Settings.Default.Save();
        }

        public static void SetYoutubeAccountName(string name) {
            Settings.Default.YoutubeAccountName = name;
            Settings.Default.Save();
        }

        /// <summary>
        /// サインイン時の発行日時(UTC)。default(DateTime)は未認証。
        /// </summary>
        public static DateTime GetYoutubeAccountIssued() {
            return Settings.Default.YoutubeAccountIssued;
        }

        public static void SetYoutubeAccountIssued(DateTime issuedUtc) {
            Settings.Default.YoutubeAccountIssued = issuedUtc;
            Settings.Default.Save();
        }

        /// <summary>
        /// 最後のトークン更新日時(UTC)。default(DateTime)は未認証。
        /// </summary>
        public static DateTime GetYoutubeRefreshIssued() {
            return Settings.Default.YoutubeRefreshIssued;
        }

        public static void SetYoutubeRefreshIssued(DateTime issuedUtc) {
            Settings.Default.YoutubeRefreshIssued = issuedUtc;
            Settings.Default.Save();
        }

        /// <summary>
        /// 前回起動時からアプリのバージョンが変わったか
        /// </summary>
        public static bool IsAppVersionChanged() {
            // Call this before SetAppVersionChangedFlg, because that call makes both sides equal.
            return Settings.Default.AppVersion != ApplicationInfoRepository.Version();
        }

        /// <summary>
        /// 起動中のバージョンを保存する
        /// </summary>
        public static void SetAppVersionChangedFlg() {
            Settings.Default.AppVersion = ApplicationInfoRepository.Version();
            Settings.Default.Save();
        }
    }
}
