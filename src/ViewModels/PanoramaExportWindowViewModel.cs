/*
 * Holds the chosen export size and exposes it twice: as SNSSizeType, and as one bool per option
 * for radio-button binding.
 */
using QuaroTia.Common;

namespace QuaroTia.ViewModels
{
    /// <summary>
    /// パノラマ書き出し設定ダイアログのViewModel
    /// </summary>
    internal class PanoramaExportWindowViewModel : ViewModelBase
    {
        #region SNSSizeType プロパティ

        /// <summary>
        /// The dialog opens with SizeHD selected.
        /// </summary>
        SNSSizeType _SNSSizeType = SNSSizeType.SizeHD;
        /// <summary>
        /// 書き出すサイズ
        /// </summary>
        public SNSSizeType SNSSizeType
        {
            get { return this._SNSSizeType; }
            set
            {
                if (this._SNSSizeType != value)
                {
                    this._SNSSizeType = value;
                    // IsSizeHD and IsSize4K are also raised because both derive from this field,
                    // which keeps the two radio buttons in step.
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
    }
}
