/*
 * Gives typed access to settings stored by ApplicationSettingsBase through the single Default
 * instance. Application-scoped values have getters only and take their values from configuration
 * or from DefaultSettingValue. User-scoped values also have setters. Each getter looks the value
 * up by name and unboxes it to the property type.
 */
using System;
using System.Configuration;

namespace QuaroTia.Properties
{
    /// <summary>
    /// アプリケーション設定。User scoped values are saved per user and survive a restart.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized returns a wrapper whose member access takes a lock, so several threads can
        /// share the one instance.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// サムネイル(正方形)の一辺のピクセル数
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("160")]
        public int ThumbnailSize
        {
            // The default text "160" is converted to the int 160. The cast is an unboxing cast, so
            // the stored value must already be an int, or it throws InvalidCastException.
            get { return (int)this["ThumbnailSize"]; }
        }

        /// <summary>
        /// Two widths are kept, narrow at 1024 and wide at 1280, and both pair with the single
        /// height of 720 below.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("1024")]
        public int MainWindowWidthNarrow
        {
            get { return (int)this["MainWindowWidthNarrow"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("1280")]
        public int MainWindowWidthWide
        {
            get { return (int)this["MainWindowWidthWide"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("720")]
        public int MainWindowHeight
        {
            get { return (int)this["MainWindowHeight"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("False")]
        public bool EnablePhase2Controls
        {
            get { return (bool)this["EnablePhase2Controls"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("True")]
        public bool EnableContinuousPlay
        {
            get { return (bool)this["EnableContinuousPlay"]; }
        }

        /// <summary>
        /// Player.DisplayDateFormatTypeの値
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public int DisplayDateFormatType
        {
            get { return (int)this["DisplayDateFormatType"]; }
            // A setter changes only the in-memory value. The value reaches the per-user store when
            // Save() is called on the settings object.
            set { this["DisplayDateFormatType"] = value; }
        }

        /// <summary>
        /// Player.DisplaySpeedFormatTypeの値
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public int DisplaySpeedFormatType
        {
            get { return (int)this["DisplaySpeedFormatType"]; }
            set { this["DisplaySpeedFormatType"] = value; }
        }

        [UserScopedSetting]
        public string LastSelectedFolderPath
        {
            get { return (string)this["LastSelectedFolderPath"]; }
            set { this["LastSelectedFolderPath"] = value; }
        }

        /// <summary>
        /// 0:Desktop 1:MyComputer
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int RootFolderShowFlg
        {
            get { return (int)this["RootFolderShowFlg"]; }
            set { this["RootFolderShowFlg"] = value; }
        }

        [UserScopedSetting]
        public string YoutubeAccountName
        {
            get { return (string)this["YoutubeAccountName"]; }
            set { this["YoutubeAccountName"] = value; }
        }

        /// <summary>
        /// This default text parses to DateTime.MinValue, as does the default of
        /// YoutubeRefreshIssued below.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0001-01-01T00:00:00")]
        public DateTime YoutubeAccountIssued
        {
            get { return (DateTime)this["YoutubeAccountIssued"]; }
            set { this["YoutubeAccountIssued"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0001-01-01T00:00:00")]
        public DateTime YoutubeRefreshIssued
        {
            get { return (DateTime)this["YoutubeRefreshIssued"]; }
            set { this["YoutubeRefreshIssued"] = value; }
        }

        /// <summary>
        /// 前回起動時のアプリバージョン(ApplicationInfoRepository.Version()の値)
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int AppVersion
        {
            get { return (int)this["AppVersion"]; }
            set { this["AppVersion"] = value; }
        }
    }
}
