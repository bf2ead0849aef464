using QuaroTia.Models.DataBase;

namespace QuaroTia.ViewModels.UserControls
{
    /// <summary>
    /// View model for the map part. MapUserControl watches the lower camel case property names
    /// raised here ("fileData", "currentPosition", "zoomIncrement", "zoomDecrement").
    /// </summary>
    internal class MapUserControlViewModel : ViewModelBase
    {
        /// <summary>
        /// 現在のファイル(ファイルが無い場合はnull)
        /// </summary>
        public FileData FileData { get; private set; }

        /// <summary>
        /// グループ(Rno)のすべてのファイル(単独ファイルの場合はnull)
        /// </summary>
        public FileData[] AllFiles { get; private set; }

        /// <summary>
        /// 現在の再生位置(ミリ秒)
        /// </summary>
        public long CurrentPosition { get; private set; }

        public MapUserControlViewModel(FileData fileData, FileData[] allFiles)
        {
            this.FileData = fileData;
            this.AllFiles = allFiles;
        }

        /// <summary>
        /// プレイヤーが次のファイルに進んだ際に現在のファイルを更新する
        /// </summary>
        public void UpdateFileData(FileData fileData)
        {
            this.FileData = fileData;
            this.RaisePropertyChanged("fileData");
        }

        /// <summary>
        /// 再生位置を更新する
        /// </summary>
        public void UpdateCurrentPosition(long currentPosition)
        {
            this.CurrentPosition = currentPosition;
            this.RaisePropertyChanged("currentPosition");
        }

        /// <summary>
        /// 地図を拡大する
        /// </summary>
        public void IncrementZoom()
        {
            this.RaisePropertyChanged("zoomIncrement");
        }

        /// <summary>
        /// 地図を縮小する
        /// </summary>
        public void DecrementZoom()
        {
            this.RaisePropertyChanged("zoomDecrement");
        }
    }
}
