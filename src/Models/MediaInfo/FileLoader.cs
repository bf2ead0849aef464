/*
 * Scans a folder tree for camera movie, log and picture files and turns each into a FileData
 * record. Load collects the matching paths and sorts the movies by path. It passes the movies,
 * with all log paths, to LoadMovies and the pictures to LoadPictures, then concatenates their
 * records and error messages. Movies take recording metadata and a thumbnail from the
 * MpegSpherical parser, and GPS points and RNO from the .LOG file of the same name. Pictures take
 * theirs from Exif tags and a fixed-layout maker note. Per-file failures become error messages and
 * other failures are wrapped in FileException; the optional token is checked after classification
 * and after each added file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;

using System.Linq;
using System.Threading;
using System.Text;
using System.Text.RegularExpressions;
using QuaroTia.Common;
using QuaroTia.Common.Exceptions;
using QuaroTia.Models.DataBase;
using QuaroTia.Properties;
using MpegSpherical;

namespace QuaroTia.Models.MediaInfo {
    /// <summary>
    ///  ファイルローダクラス
    /// </summary>
    public class FileLoader {
        /// <summary>
        ///  西暦1970年1月1日 00:00:00をUTCで表す日時。
        /// </summary>
        private static readonly DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        ///  ファイル名の正規表現パターン
        /// </summary>
        private static string FileRegexPattern = @"^[0|s]0\d{6}\.(?:MOV|LOG|JPG)$";

        /// <summary>
        /// 動画のファイル接尾辞（拡張子）
        /// </summary>
        private static string MovExtention = ".MOV";

        /// <summary>
        /// ログファイルのファイル接尾辞（拡張子）
        /// </summary>
        private static string LogExtention = ".LOG";

        /// <summary>
        /// 画像ファイルのファイル接尾辞（拡張子）
        /// </summary>
        private static string JpgExtention = ".JPG";

        /// <summary>
        /// $xxRMC情報における、緯度を示す方角を表す文字列
        /// </summary>
        private static string LocationReversalStringLat = "S";

        /// <summary>
        /// $xxRMC情報における、経度を示す方角を表す文字列
        /// </summary>
        private static string LocationReversalStringLon = "W";

        /// <summary>
        /// 指定したディレクトリのファイルを再帰的に取得し、ファイル名がMOV、LOG、JPGのパターンに一致するものを取得する。
        /// </summary>
        /// <param name="path">対象のファイルまたはディレクトリのファイルパス</param>
        /// <returns>取得したファイル情報のリスト</returns>
        public static List<String> GetFilesRecursively(string path) {
            List<String> filePaths = new List<String>();

            // Only file names of the pattern's form pass, compared ignoring case: a first
            // character from the pattern's leading class, a 0, six digits and a MOV, LOG or JPG
            // extension, so 00123456.MOV and s0123456.mov match while 0123456.MOV does not.
            string[] files = Array.FindAll(Directory.GetFiles(path), (file) => { return Regex.IsMatch(System.IO.Path.GetFileName(file), FileRegexPattern, RegexOptions.IgnoreCase); });
            // Subfolder results are added before this folder's own files, so the list is grouped
            // by folder but not sorted; Load sorts only the movie paths.
            foreach (string folder in Directory.GetDirectories(path)) {
                List<String> subFiles = GetFilesRecursively(folder);
                if (subFiles == null) {
                    continue;
                }
                filePaths.AddRange(subFiles);
            }
            if (files != null) {
                filePaths.AddRange(files);
            }
            return filePaths;
        }

        /// <summary>
        /// 指定したフォルダ配下のMOVファイル情報のリストを返す。
        /// </summary>
        /// <param name="path">対象のファイルまたはディレクトリのファイルパス</param>
        /// <param name="errorMessages">出力先のエラーメッセージ情報</param>
        /// <param name="cToken">キャンセルトークン</param>
        /// <returns>再帰的に取得したファイル情報のリスト</returns>
        public static List<FileData> Load(string path, out List<string> errorMessages, CancellationToken? cToken = null) {
            List<FileData> result = new List<FileData>();
            errorMessages = new List<string>();
            try {
                var filePaths = GetFilesRecursively(path);
                /* VIDEOファイルと、LOGファイルを振り分ける。 */
                var movFileNames = filePaths.Where(x => Path.GetFileName(x).EndsWith(MovExtention, StringComparison.OrdinalIgnoreCase)).OrderBy(x => x).ToList();
                // Log paths keep their enumerated form, because LoadMovies matches them by exact
                // string against each movie path with its extension changed.
                var logFilePaths = filePaths.Where(x => Path.GetFileName(x).EndsWith(LogExtention, StringComparison.OrdinalIgnoreCase)).ToList();
                var jpgFileNames = filePaths.Where(x => Path.GetFileName(x).EndsWith(JpgExtention, StringComparison.OrdinalIgnoreCase)).ToList();

                // Cancellation is checked once the tree walk is done, before any file is opened.
                if (cToken != null) {
                    cToken.Value.ThrowIfCancellationRequested();
                }

                List<string> logMsgMovie;
                result.AddRange(LoadMovies(movFileNames, logFilePaths, out logMsgMovie, cToken));

                List<string> logMsgPicture;
                result.AddRange(LoadPictures(jpgFileNames, out logMsgPicture, cToken));

                // Movie messages come first, followed by picture messages.
                logMsgMovie.AddRange(logMsgPicture);
                errorMessages = logMsgMovie;
            }
            catch (OperationCanceledException e) {
                // Cancellation passes through unwrapped so callers can tell it apart from a read
                // failure, which becomes a FileException with the cause as inner exception.
                throw e;
            }
            catch (Exception ex) {
                throw new FileException("Failed to read file.", ex);
            }
            return result;
        }

        /// <summary>
        /// ディレクトリパス一覧から動画ファイルの動画情報の取得を行う。
        /// </summary>
        /// <param name="paths">対象のファイルまたはディレクトリのファイルパス一覧</param>
        /// <param name="logs">対象ファイル一覧に対して対になるログファイルの一覧</param>
        /// <param name="errorMessages">エラーとなったパス情報</param>
        /// <param name="cToken">キャンセルトークン</param>
        /// <returns></returns>
        private static List<FileData> LoadMovies(List<string> paths, List<string> logs, out List<string> errorMessages, CancellationToken? cToken = null) {
            List<FileData> result = new List<FileData>();
            errorMessages = new List<string>();

            foreach (var path in paths) {
                var movieType = GetMovieType(path);
                // GetMovieType returns null only for a null or empty path.
                if (movieType == null) {
                    continue;
                }

                // A front file is skipped only when its original exists and an entry already added
                // for that original has recorded this front path; otherwise it is loaded as its
                // own entry.
                if (movieType == MovieType.Front &&
                    File.Exists(GetMovieTypePath(path, MovieType.Original)) &&
                    result.Where(file => file.FrontFilePath == path).Count() > 0) {
                    continue;
                }

                var fileData = new FileData();
                fileData.FileType = (int)FileType.MOVIE;
                fileData.MovieType = (int)movieType.Value;

                // The parser made here is used again below for duration and frame size once tag
                // parsing has succeeded.
                var info = new MpegUtils(path);
                try {
                    var movieInfo = info.parseTags();
                    // startTime is in seconds since the Unix epoch; scaling it to milliseconds and
                    // adding it to the UTC epoch gives a UTC time, so 86400 gives 1970-01-02
                    // 00:00:00 UTC.
                    long ms = movieInfo.startTime * 1000;
                    DateTime time = (unixEpoch + TimeSpan.FromMilliseconds(ms));
                    fileData.RecDate = time;
                    fileData.RecType = (int)movieInfo.recKind;
                    fileData.CameraMode = (int)movieInfo.cameraMode;
                    fileData.RotateType = (int)movieInfo.rotateType;
                    fileData.StitchParameters = movieInfo.stitchParameters;
                    // A movie without embedded stitch parameters gets the fixed 20-value default
                    // set.
                    if (fileData.StitchParameters == null) {
                        fileData.StitchParameters = GetDefaultStitchParameters();
                    }

                    // The check comes after the fields were set, but the catch below drops the
                    // whole record, so a movie whose recording kind failed to parse is reported
                    // and never added.
                    if (movieInfo.recKind == -1) {
                        throw new Exception("rekKindのパースに失敗しました。");
                    }

                    // The thumbnail is cut and rotated according to front or original type, camera
                    // mode and rotation, at the configured ThumbnailSize.
                    var thumb = ResizeImageThumbnail(movieInfo.thumbnail, Settings.Default.ThumbnailSize, movieType.Value, (CameraMode)fileData.CameraMode, (RotateType)fileData.RotateType);
                    fileData.Thumb = thumb;
                    if (thumb != null) {
                        thumb.Dispose();
                        thumb = null;
                    }
                    if (movieInfo.thumbnail != null) {
                        movieInfo.thumbnail.Dispose();
                        movieInfo.thumbnail = null;
                    }
                }
                catch (Exception) {
                    // Any failure in tag parsing or thumbnail making reports the path with the
                    // missing-metadata message and skips the movie.
                    errorMessages.Add(String.Format(Languages.ErrorMessageMetadataNotfound, path));
                    continue;
                }

                // ファイル名
                fileData.FileName = System.IO.Path.GetFileName(path);
                // ファイルパス
                fileData.FilePath = path;
                // フロントファイル名
                fileData.FrontFileName = null;
                // フロントファイルパス
                fileData.FrontFilePath = null;
                // Only originals look for a partner front file, whose name swaps the first
                // character for s; the front path recorded here is what the skip check above looks
                // for when it meets that front file.
                if (movieType == MovieType.Original) {
                    // 0ファイルの場合はフロントファイルのパスを取得し、ファイルが存在したら設定する
                    var frontFilePath = GetFrontFileName(path);
                    if (File.Exists(frontFilePath)) {
                        fileData.FrontFileName = System.IO.Path.GetFileName(frontFilePath);
                        fileData.FrontFilePath = frontFilePath;
                    }
                }

                // 動画の再生時間
                fileData.PlaybackDurationMillis = info.getDuration();

                // 動画の解像度
                fileData.Resolution = info.GetFrameSize();

                // ログファイル
                string logFilePath = Path.ChangeExtension(path, LogExtention);
                // Path.ChangeExtension puts the upper-case .LOG on the movie path, and Contains
                // compares exactly, so only a log listed under that same spelling is read.
                if (logs.Contains(logFilePath)) {
                    // A log that cannot be read or parsed, such as one with a non-numeric RNO,
                    // leaves RNONumber and Locations at their defaults and adds no error message.
                    try {
                        var logData = GetLog(logFilePath);
                        fileData.RNONumber = logData.RNO;
                        fileData.Locations = logData.Locations;
                    }
                    catch (Exception) {
                    }
                }

                if (fileData.RecDate == null) {
                    // 動画の作成日時が取得できない場合は、ファイルのタイムスタンプを取得する
                    var file = new FileInfo(path);
                    fileData.RecDate = file.LastWriteTime;
                }

                result.Add(fileData);

                if (cToken != null) {
                    cToken.Value.ThrowIfCancellationRequested();
                }
            }

            return result;
        }

        /// <summary>
        /// ディレクトリパス一覧から画像ファイルの動画情報の取得を行う。
        /// </summary>
        /// <param name="paths">対象のファイルまたはディレクトリのファイルパス一覧</param>
        /// <param name="errorMessages">エラーとなったパス情報</param>
        /// <param name="cToken">キャンセルトークン</param>
        /// <returns></returns>
        private static List<FileData> LoadPictures(List<string> paths, out List<string> errorMessages, CancellationToken? cToken = null) {
            List<FileData> result = new List<FileData>();
            errorMessages = new List<string>();

            foreach (var path in paths) {
                var fileData = new FileData();
                ExifInfo paraminfo;
                try {
                    paraminfo = GetExifFromPath(path);
                }
                catch (Exception) {
                    // A picture that cannot be read is reported and skipped like one without Exif.
                    errorMessages.Add(String.Format(Languages.ErrorMessageExifNotFound, path));
                    continue;
                }
                /*　フロントビデオ・オリジナル動画のExif情報が無いものは、スキップするする。 */
                if (paraminfo.RecType == null || paraminfo.RecType != 0) {
                    errorMessages.Add(String.Format(Languages.ErrorMessageExifNotFound, path));
                    continue;
                }

                fileData.FileType = (int)FileType.PICTURE;
                // Pictures are stored as originals with no recording kind, and their playback
                // duration is set to null below.
                fileData.MovieType = (int)MovieType.Original;
                fileData.RecType = (int)RecType.NONE;
                fileData.CameraMode = paraminfo.CameraMode.Value;
                fileData.RotateType = paraminfo.RotateType.Value;
                fileData.StitchParameters = paraminfo.StitchParams;
                if (fileData.StitchParameters == null) {
                    fileData.StitchParameters = GetDefaultStitchParameters();
                }

                // ファイル名
                fileData.FileName = Path.GetFileName(path);
                // ファイルパス
                fileData.FilePath = path;
                // タイトル
                fileData.Title = paraminfo.Title;
                // 録画日時
                fileData.RecDate = paraminfo.TimeStamp;

                if (fileData.RecDate == null) {
                    // 動画の作成日時が取得できない場合は、ファイルのタイムスタンプを取得する
                    var file = new FileInfo(path);
                    fileData.RecDate = file.LastWriteTime;
                }

                // 動画の再生時間
                fileData.PlaybackDurationMillis = null;

                Bitmap image = null;
                try {
                    // The picture is opened again as a Bitmap, apart from the Exif read, to make
                    // the thumbnail and to take its height as the resolution.
                    image = new Bitmap(path);
                    var thumb = ResizeImageThumbnail(image, Settings.Default.ThumbnailSize, MovieType.Original, (CameraMode)fileData.CameraMode, (RotateType)fileData.RotateType);
                    fileData.Thumb = thumb;

                    // 動画の解像度の取得(リソースを開放する前に取得しておく)
                    fileData.Resolution = image.Size.Height;

                    if (image != null) {
                        image.Dispose();
                        image = null;
                    }
                    if (thumb != null) {
                        thumb.Dispose();
                        thumb = null;
                    }
                }
                catch (Exception) {
                    // A failure while opening or resizing leaves Thumb and Resolution unset, and
                    // the picture is still added with its Exif data.
                    image?.Dispose();
                }

                // Each picture gets a single location built from its GPS tags, with FileId 0.
                var locdata = new LocationData();
                locdata.FileId = 0;
                // 逆の場合は南北の符号をマイナスにして設定する
                locdata.Lat = LocationReversalStringLat.Equals(paraminfo.LatDir) ? -paraminfo.Lat : paraminfo.Lat;
                // Longitude works the same way with W: 139.75 with direction W is stored as
                // -139.75.
                locdata.Lon = LocationReversalStringLon.Equals(paraminfo.LonDir) ? -paraminfo.Lon : paraminfo.Lon;
                locdata.Speed = paraminfo.Speed;
                // The location keeps the Exif timestamp, which stays null when no date tag parsed,
                // even though RecDate above fell back to the file time.
                locdata.TimeStamp = paraminfo.TimeStamp;
                fileData.Locations = new List<LocationData> { locdata };

                result.Add(fileData);
                if (cToken != null) {
                    cToken.Value.ThrowIfCancellationRequested();
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the partner path by replacing the first character of the file name with s for
        /// Front or 0 for any other type, joining the parts with forward slashes and unescaping
        /// percent-escapes. For example, C:\m\00123456.MOV with Front gives C:/m/s0123456.MOV. Null
        /// or empty input gives null.
        /// </summary>
        public static string GetMovieTypePath(string filePath, MovieType movieType) {
            char[] pathSeparators = { '/', '\\' };
            if (filePath != null && filePath.Length > 0) {
                var paths = filePath.Split(pathSeparators);
                var fileNameIndex = paths.Length - 1;

                if (movieType == MovieType.Front) {
                    paths[fileNameIndex] = "s" + paths[fileNameIndex].Substring(1);
                }
                else {
                    paths[fileNameIndex] = "0" + paths[fileNameIndex].Substring(1);
                }
                return Uri.UnescapeDataString(String.Join("/", paths));
            }
            return null;
        }

        /// <summary>
        /// Classifies by the first character of the file name only: s or S is Front, anything else
        /// Original; null or empty paths give null.
        /// </summary>
        public static MovieType? GetMovieType(string filePath) {
            char[] pathSeparators = { '/', '\\' };
            if (filePath != null && filePath.Length > 0) {
                var paths = filePath.Split(pathSeparators);
                var fileNameIndex = paths.Length - 1;

                if (paths[fileNameIndex].Substring(0, 1) == "s" || paths[fileNameIndex].Substring(0, 1) == "S") {
                    return MovieType.Front;
                }
                else {
                    return MovieType.Original;
                }
            }
            return null;
        }

        /// <summary>
        /// Puts s in place of the file name's first character; when that file exists, the name is
        /// read back with Directory.GetFiles so the returned path carries the on-disk spelling, and
        /// Single requires exactly one match. An empty path or a missing file gives null.
        /// </summary>
        public static string GetFrontFileName(string filePath) {
            char[] pathSeparators = { '/', '\\' };
            if (filePath != null && filePath.Length > 0) {
                var paths = filePath.Split(pathSeparators);
                var fileNameIndex = paths.Length - 1;
                paths[fileNameIndex] = "s" + paths[fileNameIndex].Substring(1);
                string pathGettingFromFilePath = String.Join("/", paths);

                if (File.Exists(Uri.UnescapeDataString(pathGettingFromFilePath))) {
                    return Directory.GetFiles(Path.GetDirectoryName(pathGettingFromFilePath), Path.GetFileName(pathGettingFromFilePath)).Single();
                }
            }
            return null;
        }

        /// <summary>
        /// Scales the source so a reference square fits toSize, then crops a toSize-wide square and
        /// rotates it; a null source gives null, and the returned bitmap is a new one the caller
        /// must dispose.
        /// </summary>
        private static Bitmap ResizeImageThumbnail(Bitmap source, int toSize, MovieType movieType, CameraMode cameraMode, RotateType rotateType) {
            if (source == null) {
                return null;
            }

            // 任意サイズの正方形の画像の中心を切り取るように、サイズを調整する。

            //切り取る前の元画像の座標情報
            var bmpSize = source.Size;
            // A non-square source counts half its width as the square side unless its height is
            // larger: 3840x1920 gives 1920, so toSize 200 scales it to 400x200, while 1000x1000
            // keeps its full width and scales to 200x200.
            int originSquareSize = Math.Max(bmpSize.Width == bmpSize.Height ? bmpSize.Width : bmpSize.Width / 2, bmpSize.Height);

            double resizeRate = (double)toSize / originSquareSize;

            //内容をコピーする画像
            Bitmap resizeSquare = new Bitmap((int)(bmpSize.Width * resizeRate), (int)(bmpSize.Height * resizeRate));

            Graphics g = Graphics.FromImage(resizeSquare);

            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            //内容をコピー
            g.DrawImage(source, 0, 0, resizeSquare.Width, resizeSquare.Height);
            g.Dispose();

            /*　オリジナル動画でアクションモードでは右下、通常モードでは左下を切り抜く。フロントは中央の位置を切り抜く。 */
            var srcRect = new Rectangle(0, 0, toSize, toSize);
            // With the 400x200 example, a front crop starts at X 100, an action-mode original at X
            // 200 and any other original at X 0.
            if (movieType == MovieType.Front) {
                srcRect.X = (resizeSquare.Width - srcRect.Width) / 2;
            }
            else {
                srcRect.X = cameraMode == CameraMode.ACTION ? resizeSquare.Width - toSize : 0;
            }
            //内容をコピーした画像から切り取り
            Bitmap resizeDest = resizeSquare.Clone(srcRect, resizeSquare.PixelFormat);

            /* アクションモードの場合、回転の向きを反転する。 */
            if (cameraMode == CameraMode.ACTION) {
                // Rotate0 and Rotate180 are unchanged by the swap.
                switch (rotateType) {
                case RotateType.Rotate90:
                    rotateType = RotateType.Rotate270;
                    break;
                case RotateType.Rotate270:
                    rotateType = RotateType.Rotate90;
                    break;
                }
            }

            /* サムネイルの回転 */
            if (movieType != MovieType.Front) {
                // Front thumbnails are never rotated, and Rotate0 or any other value leaves the
                // crop as it is.
                switch (rotateType) {
                case RotateType.Rotate90:
                    resizeDest.RotateFlip(System.Drawing.RotateFlipType.Rotate90FlipNone);       //90度回転
                    break;
                case RotateType.Rotate180:
                    resizeDest.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipNone);     //180度回転
                    break;
                case RotateType.Rotate270:
                    resizeDest.RotateFlip(System.Drawing.RotateFlipType.Rotate270FlipNone);     //270度回転
                    break;
                }
            }

            // Only the scaled intermediate is disposed here; the cropped clone is returned.
            resizeSquare.Dispose();
            resizeSquare = null;
            return resizeDest;
        }

        /// <summary>
        /// Values collected from one picture's Exif tags; each stays null when its tag is absent,
        /// and RecType, RotateType and CameraMode are filled only together from the maker note.
        /// </summary>
        private class ExifInfo {
            public string Title { get; set; }
            public int? RecType { get; set; }
            public int? CameraMode { get; set; }
            public int? RotateType { get; set; }
            public double? Lat { get; set; }
            public string LatDir { get; set; }
            public double? Lon { get; set; }
            public string LonDir { get; set; }
            public double? Speed { get; set; }
            public float[] StitchParams { get; set; }
            public DateTime? TimeStamp { get; set; }
        }

        /// <summary>
        /// Reads the picture's property items in one pass and matches them by tag id and, for most
        /// tags, by value type, so a tag of an unexpected type is ignored. The GPS date and time
        /// are combined after the loop because the two tags can come in either order. Errors
        /// opening the file or reading a field propagate to LoadPictures.
        /// </summary>
        private static ExifInfo GetExifFromPath(string path) {
            var exif = new ExifInfo();
            string dateStr = null;
            string timeStr = null;
            double timeSec = 0;
            using (Bitmap bitmap = new Bitmap(path)) {
                foreach (var item in bitmap.PropertyItems) {
                    if (item.Id == (int)ExifPropertyTagId.ImageDescription && item.Type == (int)ExifValueType.ASCII) {
                        string title = ParseExifASCIIValue(item.Value);
                        exif.Title = title;
                    }
                    else if (item.Id == (int)ExifPropertyTagId.GPSLatitudeRef && item.Type == (int)ExifValueType.ASCII) {
                        string latStr = ParseExifASCIIValue(item.Value);
                        exif.LatDir = latStr;
                    }
                    else if (item.Id == (int)ExifPropertyTagId.GPSLatitude && item.Type == (int)ExifValueType.Rational) {
                        double lat = ParseExifLocationValue(item.Value, item.Len);
                        exif.Lat = lat;
                    }
                    else if (item.Id == (int)ExifPropertyTagId.GPSLongitudeRef && item.Type == (int)ExifValueType.ASCII) {
                        string lonRef = ParseExifASCIIValue(item.Value);
                        exif.LonDir = lonRef;
                    }
                    else if (item.Id == (int)ExifPropertyTagId.GPSLongitude && item.Type == (int)ExifValueType.Rational) {
                        double lon = ParseExifLocationValue(item.Value, item.Len);
                        exif.Lon = lon;
                    }
                    else if (item.Id == (int)ExifPropertyTagId.GPSTimeStamp && item.Type == (int)ExifValueType.Rational) {
                        timeSec = ParseExifTimeValue(item.Value, item.Len);
                    }
                    else if (item.Id == (int)ExifPropertyTagId.GPSSpeed && item.Type == (int)ExifValueType.Rational) {
                        double speed = ParseExifSingleRationalValue(item.Value);
                        exif.Speed = speed;
                    }
                    else if (item.Id == (int)ExifPropertyTagId.GPSDateStamp && item.Type == (int)ExifValueType.ASCII) {
                        dateStr = ParseExifASCIIValue(item.Value);
                    }
                    else if (item.Id == (int)ExifPropertyTagId.DateTime) {
                        // The DateTime tag is read as its first 19 characters, the length of
                        // yyyy:MM:dd HH:mm:ss; a shorter value throws, and the caller reports the
                        // picture.
                        timeStr = ReadExifStringField(item.Value, 19);
                    }
                    else if (item.Id == (int)ExifPropertyTagId.MakerNote) {
                        // Maker note values are read at fixed byte offsets in the machine's byte
                        // order; a maker note shorter than 254 bytes throws, and the picture is
                        // then reported and not loaded.
                        var extCameraMode = BitConverter.ToInt16(item.Value, 14);
                        exif.RecType = BitConverter.ToInt32(item.Value, 22);

                        var designatedDisplay = BitConverter.ToInt16(item.Value, 50);
                        exif.RotateType = BitConverter.ToInt32(item.Value, 58);

                        var displayMode = BitConverter.ToInt16(item.Value, 62);
                        exif.CameraMode = BitConverter.ToInt32(item.Value, 70);

                        /* 埋め込まれているバイナリ配列について
                         * offset134:  配列長
                         * offset174： 上から縦に20個並んでいるfloat配列。 */
                        var stitchParamLength = BitConverter.ToInt16(item.Value, 134);
                        // Exactly 20 floats are read at 4-byte steps from a fixed start, the same
                        // count as the default parameter set.
                        var floatList = new float[20];
                        for (int i = 0; i < 20; i++) {
                            floatList[i] = BitConverter.ToSingle(item.Value, 174 + i * 4);
                        }
                        exif.StitchParams = floatList;

                    }
                }
            }

            // A GPS date wins over the DateTime tag, and the GPS time of day is added to it:
            // 2017:06:01 with 45296 seconds gives 12:34:56 UTC that day, then converted to local
            // time. A GPS date that doesn't parse sets no timestamp, and DateTime isn't tried.
            if (!String.IsNullOrEmpty(dateStr)) {
                DateTime dt;
                if (DateTime.TryParseExact(dateStr, "yyyy:MM:dd", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out dt)) {
                    dt = dt.AddSeconds(timeSec);
                    dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
                    exif.TimeStamp = dt.ToLocalTime();
                }
            }
            else {
                // The DateTime tag parses with unspecified kind, which ToLocalTime treats as UTC.
                DateTime dt;
                if (!String.IsNullOrEmpty(timeStr) && DateTime.TryParseExact(timeStr, "yyyy:MM:dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out dt)) {
                    exif.TimeStamp = dt.ToLocalTime();
                }
            }
            return exif;
        }

        /// <summary>
        /// Decodes ASCII and strips NUL characters at both ends, such as the terminator Exif
        /// strings carry.
        /// </summary>
        private static string ParseExifASCIIValue(byte[] value) {
            return Encoding.ASCII.GetString(value).Trim('\0');
        }

        /// <summary>
        /// Reads one unsigned rational, numerator then denominator, in the machine's byte order; a
        /// zero denominator or a value shorter than 8 bytes gives 0.
        /// </summary>
        private static double ParseExifSingleRationalValue(byte[] value) {
            double result = 0.0f;
            try {
                uint top = BitConverter.ToUInt32(value, 0);
                uint bottom = BitConverter.ToUInt32(value, 4);
                if (bottom > 0u) {
                    result = (double)top / (double)bottom;
                }
            }
            catch (Exception) {
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Turns degrees, minutes and seconds into decimal degrees: 35/1, 30/1, 36/1 gives 35 + 0.5
        /// + 0.01 = 35.51; any failure gives 0.
        /// </summary>
        private static double ParseExifLocationValue(byte[] value, int len) {
            double result = 0;
            try {
                double[] parsedValues = ParseExifRationalArrayValue(value, len);
                result = parsedValues[0];
                result += parsedValues[1] / 60;
                result += (parsedValues[2] / 60) / 60;
            }
            catch (Exception) {
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// UTC時刻形式のExif の時刻情報のパースを行う。
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static double ParseExifTimeValue(byte[] value, int len) {
            // Hours, minutes and seconds become seconds of the day: 12, 34, 56 gives 45296; any
            // failure gives 0.
            double result = 0.0f;
            try {
                double[] parsedValues = ParseExifRationalArrayValue(value, len);
                result = parsedValues[0] * 60 * 60;
                result += parsedValues[1] * 60;
                result += parsedValues[2];
            }
            catch (Exception) {
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Reads len / 8 rationals into a three-slot array: fewer leave the rest at 0, a zero
        /// denominator gives 0 for that slot, and more than three throw, which the location and
        /// time parsers turn into 0.
        /// </summary>
        private static double[] ParseExifRationalArrayValue(byte[] value, int len) {
            double[] result = new double[3];
            for (int i = 0; i < len / 8; i++) {
                uint top = BitConverter.ToUInt32(value, i * 8);
                uint bottom = BitConverter.ToUInt32(value, i * 8 + 4);
                double parsedValue = 0.0f;
                if (bottom > 0u) {
                    parsedValue = (double)top / (double)bottom;
                }
                result[i] = parsedValue;
            }
            return result;
        }

        private static string ReadExifStringField(byte[] value, int length) {
            // Reads exactly length bytes from the start, without trimming.
            return Encoding.ASCII.GetString(value, 0, length);
        }

        /// <summary>
        /// CAMRレコードの情報を録画種別情報に変換する。
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        private static int GetRecType(MpegUtils.MpegBox box) {
            byte[] recTypeBytes = new byte[4];
            Array.Copy(box.data, 12, recTypeBytes, 0, 4);
            // The four bytes at offset 12 are reversed before BitConverter reads them, so a
            // big-endian field reads correctly on a little-endian machine: 00 00 00 02 gives 2.
            int recType = BitConverter.ToInt32(recTypeBytes.Reverse().ToArray(), 0);
            return recType;
        }

        /// <summary>
        /// Values gathered from one .LOG file; Locations starts empty, so a log without usable RMC
        /// lines yields no points.
        /// </summary>
        private class LogData {
            public int RNO;
            public DateTime? TimeStamp;
            public List<LocationData> Locations = new List<LocationData>();
        }

        /// <summary>
        /// ログファイルからRNO番号、日時、位置情報を取得する。
        /// </summary>
        /// <param name="path">ログファイルのパス</param>
        /// <returns>取得したログ情報</returns>
        private static LogData GetLog(string path) {
            var result = new LogData();

            // The log is read as Shift_JIS text line by line, skipping blank lines.
            using (var sr = new StreamReader(path, Encoding.GetEncoding("Shift_JIS"))) {
                while (!sr.EndOfStream) {
                    var line = sr.ReadLine();
                    if (String.IsNullOrEmpty(line)) {
                        continue;
                    }
                    if (line.IndexOf("=") >= 0) {
                        string[] keyValueStr = line.Split('=');
                        // Only lines with exactly one = count as key=value pairs; keys and values
                        // aren't trimmed, so a key written with spaces around it won't match.
                        if (keyValueStr.Count() != 2) {
                            continue;
                        }
                        var key = keyValueStr[0];
                        var val = keyValueStr[1];


                        if (key.Equals("RNO") && !String.IsNullOrEmpty(val)) {
                            // int.Parse throws on a non-numeric RNO, which abandons the whole log
                            // in LoadMovies.
                            result.RNO = int.Parse(val);
                        }
                        else if (key.Equals("UTC") && !String.IsNullOrEmpty(val)) {
                            DateTime timeStamp;
                            // UTC lines use dots in the date, as in 2017.06.01 12:34:56, and are
                            // converted from UTC to local time; a value that doesn't parse is
                            // ignored.
                            if (DateTime.TryParseExact(val, "yyyy.MM.dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out timeStamp)) {
                                timeStamp = DateTime.SpecifyKind(timeStamp, DateTimeKind.Utc);
                                result.TimeStamp = timeStamp.ToLocalTime();
                            }
                        }
                    }
                    else if (line.StartsWith("$")) {
                        string[] kvstr = line.Split(',');
                        // $xxRMC情報以外は、スキップする。
                        if (kvstr.Count() != 13 || !kvstr[0].EndsWith("RMC")) {
                            continue;
                        }
                        LocationData locdata = new LocationData();
                        // A point whose status isn't A is still added, with its timestamp but no
                        // position or speed.
                        bool active = kvstr[2].Equals("A");
                        string dateStr = kvstr[9];
                        string timeStr = kvstr[1];
                        locdata.TimeStamp = GetTimeStampFromRMCFormattedString(dateStr, timeStr);

                        // データが有効な場合のみ値を採用する。
                        if (active) {
                            string latNum = kvstr[3];
                            string latRef = kvstr[4];
                            locdata.Lat = GetLocationDegreeFromRMCFormattedString(latNum, LocationReversalStringLat.Equals(latRef));
                            string lonNum = kvstr[5];
                            string lonRef = kvstr[6];
                            locdata.Lon = GetLocationDegreeFromRMCFormattedString(lonNum, LocationReversalStringLon.Equals(lonRef));
                            double speed;
                            // Speed parses with the invariant culture, so a dot is the decimal
                            // separator; text that doesn't parse gives null.
                            if (double.TryParse(kvstr[7], NumberStyles.Float, CultureInfo.InvariantCulture, out speed)) {
                                locdata.Speed = speed;
                            }
                            else {
                                locdata.Speed = null;
                            }
                        }
                        result.Locations.Add(locdata);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Converts ddmm.mmmm or dddmm.mmmm text to decimal degrees: 3530.5 gives 35 + 30.5/60 ≈
        /// 35.5083 and 13945.0 gives 139.75, negated when reversal is set; text that doesn't parse
        /// gives null.
        /// </summary>
        private static double? GetLocationDegreeFromRMCFormattedString(string str, bool reversal) {
            double positionValue;
            if (double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out positionValue)) {
                double value = 0;
                value = Math.Floor(positionValue / 100);
                value += (positionValue - value * 100) / 60;
                // 逆の場合は南北の符号をマイナスにして設定する
                return reversal ? -value : value;
            }
            return null;
        }

        private static DateTime? GetTimeStampFromRMCFormattedString(string dateStr, string timeStr) {
            DateTime result;
            double dateval = 0;
            if (double.TryParse(dateStr, NumberStyles.Float, CultureInfo.InvariantCulture, out dateval)) {
                // The first two digits of the ddmmyy value are the day and the last two, plus
                // 2000, the year; so 010617 becomes 1 June 2017.
                int day = (int)Math.Floor(dateval / 10000);
                int month = (int)Math.Floor((dateval - day * 10000) / 100);
                int year = (int)dateval - day * 10000 - month * 100 + 2000;
                // A day or month out of range, as in 000000, throws here and ends the log read.
                result = new DateTime(year, month, day);
            }
            else {
                return null;
            }
            double timeval = 0;
            if (double.TryParse(timeStr, NumberStyles.Float, CultureInfo.InvariantCulture, out timeval)) {
                // The hhmmss.ss time is added as an offset from midnight: 123456.50 gives
                // 12:34:56.5.
                int hour = (int)Math.Floor(timeval / 10000);
                int min = (int)Math.Floor((timeval - hour * 10000) / 100);
                double sec = timeval - hour * 10000 - min * 100;
                result = result.AddHours(hour);
                result = result.AddMinutes(min);
                result = result.AddSeconds(sec);
            }
            else {
                return null;
            }
            // The combined value is taken as UTC and returned in local time; an unparseable date
            // or time gives null instead.
            result = DateTime.SpecifyKind(result, DateTimeKind.Utc);
            result = result.ToLocalTime();
            return result;
        }

        private static float[] GetDefaultStitchParameters() {
            // A new array is built on each call, so callers own their copy; its 20 values match
            // the count read from picture maker notes.
            return new float[]{
                1.0f, 0.0f, 0.0f, 0.0f,
                0.0f, 1.0f, 0.0f, 0.0f,
                0.0f, 0.0f, 1.0f, 50.7f,
                0.5f, 0.5f, 0.5f, 0.5f,
                1, 1, 0, 0
            };
        }
    }
}
