using QuaroTia.Common;

namespace QuaroTia.ViewModels
{
    /// <summary>
    /// SNSアップロード設定ダイアログのViewModel
    /// </summary>
    internal class SNSUploadWindowViewModel : ViewModelBase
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


        #region SNSSizeType プロパティ

        SNSSizeType _SNSSizeType = SNSSizeType.SizeHD;
        /// <summary>
        /// アップロードするサイズ
        /// </summary>
        public SNSSizeType SNSSizeType
        {
            get { return this._SNSSizeType; }
            set
            {
                if (this._SNSSizeType != value)
                {
                    this._SNSSizeType = value;
                    this.RaisePropertyChanged("SNSSizeType");
                    this.RaisePropertyChanged("IsSizeHD");
                    this.RaisePropertyChanged("IsSize4K");
                }
            }
        }

        // The size radio buttons bind these; only the button being checked changes the size.
        public bool IsSizeHD
        {
            get { return this.SNSSizeType == SNSSizeType.SizeHD; }
            set { if (value) this.SNSSizeType = SNSSizeType.SizeHD; }
        }

        public bool IsSize4K
        {
            get { return this.SNSSizeType == SNSSizeType.Size4K; }
            set { if (value) this.SNSSizeType = SNSSizeType.Size4K; }
        }
        #endregion


        #region SNSPrivacyType プロパティ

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
