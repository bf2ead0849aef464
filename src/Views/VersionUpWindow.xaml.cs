using System.Windows;
using QuaroTia.Models.Repository;

namespace QuaroTia.Views
{
    /// <summary>
    /// バージョン案内ダイアログ。TransitionAsDialogActionが引数なしのコンストラクタで開く
    /// </summary>
    public partial class VersionUpWindow : Window
    {
        /// <summary>
        /// 新しいバージョン(例: "1.2.3")
        /// </summary>
        public string Version { get; private set; }

        /// <summary>
        /// 新しいバージョンの詳細
        /// </summary>
        public string Detail { get; private set; }

        /// <summary>
        /// ダウンロードページのURL
        /// </summary>
        public string Url { get; private set; }

        public VersionUpWindow()
        {
            InitializeComponent();

            // VersionInfo keeps its values in fields, which cannot be bound, so they are copied
            // into properties of this window. The values are set before the DataContext, so no
            // change notification is needed.
            var versionInfo = VersionInfoRepository.SharedInstance().VersionInfo;
            Version = versionInfo?.GetParsedVersion();
            Detail = versionInfo?.GetParsedDetail();
            Url = versionInfo?.url;
            DataContext = this;
        }       // constructor
    }
}
