/*
 * Holds the upload dialog's video title, description and privacy choice on top of the panorama
 * export settings it inherits. Each setter raises PropertyChanged only when the value actually
 * changes. The privacy setter also announces the three IsPrivacy flags, so every radio button
 * re-reads its checked state from the one stored value.
 */
using QuaroTia.Common;

namespace QuaroTia.ViewModels
{
    /// <summary>
    /// SNSアップロード設定ダイアログのViewModel。The output size is chosen as for the panorama
    /// export.
    /// </summary>
    internal class SNSUploadWindowViewModel : PanoramaExportWindowViewModel
    {
        #region Title プロパティ

        string _Title;
        /// <summary>
        /// 動画のタイトル
        /// </summary>
        public string Title
        {
            get { return this._Title; }
            set
            {
                // The strings are compared by value, so setting the same text again raises no
                // notification and bindings are not updated twice.
                if (this._Title != value)
                {
                    this._Title = value;
                    this.RaisePropertyChanged("Title");
                }
            }
        }
        #endregion


        #region Description プロパティ

        string _Description;
        /// <summary>
        /// 動画の説明
        /// </summary>
        public string Description
        {
            get { return this._Description; }
            set
            {
                if (this._Description != value)
                {
                    this._Description = value;
                    this.RaisePropertyChanged("Description");
                }
            }
        }
        #endregion


        #region SNSPrivacyType プロパティ

        /// <summary>
        /// Starts as Private, so IsPrivacyPrivate reads true and that radio button is checked when
        /// the dialog opens.
        /// </summary>
        SNSPrivacyType _SNSPrivacyType = SNSPrivacyType.Private;
        /// <summary>
        /// 公開範囲
        /// </summary>
        public SNSPrivacyType SNSPrivacyType
        {
            get { return this._SNSPrivacyType; }
            set
            {
                if (this._SNSPrivacyType != value)
                {
                    this._SNSPrivacyType = value;
                    this.RaisePropertyChanged("SNSPrivacyType");
                    // All three flags are announced because one change unchecks one button and
                    // checks another; for example, going from Private to Public turns
                    // IsPrivacyPrivate false and IsPrivacyPublic true.
                    this.RaisePropertyChanged("IsPrivacyPublic");
                    this.RaisePropertyChanged("IsPrivacyPrivate");
                    this.RaisePropertyChanged("IsPrivacyUnlisted");
                }
            }
        }

        // The privacy radio buttons bind these; only the button being checked changes the privacy.
        public bool IsPrivacyPublic
        {
            get { return this.SNSPrivacyType == SNSPrivacyType.Public; }
            set { if (value) this.SNSPrivacyType = SNSPrivacyType.Public; }
        }

        public bool IsPrivacyPrivate
        {
            get { return this.SNSPrivacyType == SNSPrivacyType.Private; }
            set { if (value) this.SNSPrivacyType = SNSPrivacyType.Private; }
        }

        public bool IsPrivacyUnlisted
        {
            get { return this.SNSPrivacyType == SNSPrivacyType.Unlisted; }
            set { if (value) this.SNSPrivacyType = SNSPrivacyType.Unlisted; }
        }
        #endregion
    }
}
