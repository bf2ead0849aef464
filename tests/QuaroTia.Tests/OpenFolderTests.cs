/*
 * Checks the path from a folder of camera files to the catalogue. FileLoader.Load parses the
 * folder into FileData rows plus error messages, DBManager.InsertFiles stores the rows, FindFiles
 * reads them back by type, tag and mode, and DeleteFiles removes them. The folders come from
 * Recordings, which builds MOV, LOG and EXIF JPG bytes, so each expected field can be traced to a
 * fixture value. Other tests give MpegUtils broken files, give Load a file past 2 GB, and give
 * Load an already cancelled token.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using MpegSpherical;
using QuaroTia.Common;
using QuaroTia.Models;
using QuaroTia.Models.DataBase;
using QuaroTia.Models.MediaInfo;
using Xunit;

namespace QuaroTia.Tests
{
    /// <summary>Opening a folder fills the catalogue, which the categories filter and from which
    /// files are deleted.</summary>
    public class OpenFolderTests
    {
        /// <summary>
        /// Twenty stitch values, 0.5 to 10.0 in steps of 0.5. Recordings.Tags and MakerNote each
        /// write exactly 20 floats from it, so it must hold at least 20, and the loaded
        /// StitchParameters are compared to it whole.
        /// </summary>
        static readonly float[] Stitch = Enumerable.Range(1, 20).Select(i => i * 0.5f).ToArray();

        /// <summary>
        /// Builds a UTC time on the fixtures' day. The double seconds allow fractional fixes, e.g.
        /// Utc(2, 40, 2.5) for the LOG line stamped 024002.50.
        /// </summary>
        static DateTime Utc(int hour, int minute, double second) =>
            new DateTime(2017, 7, 14, hour, minute, 0, DateTimeKind.Utc).AddSeconds(second);

        /// <summary>
        /// Loose thresholds, so JPEG compression drift in the red and blue halves still classifies.
        /// A pixel right at the colour seam may match neither.
        /// </summary>
        static bool IsRed(Color c) => c.R > 180 && c.B < 80;
        static bool IsBlue(Color c) => c.B > 180 && c.R < 80;

        [Fact]
        public void OpenFolder_stores_each_readable_recording_with_its_fields_and_locations()
        {
            // Recordings creates a fresh temp folder and deletes it on dispose, so each test sees
            // only the files it writes.
            using (var rec = new Recordings())
            {
                var thumbnail = Recordings.Jpeg(320, 160);
                // Action mode, rotated 90 degrees, new layout (thumbnail at 520), with front file and LOG.
                var crash = Recordings.Mov(Recordings.Tags(1500000000, 1, 2, 6, true, Stitch, thumbnail));
                // Parking mode, old layout (thumbnail at 148).
                var parking = Recordings.Mov(Recordings.Tags(1500000060, 0, 1, 1, false, Stitch, thumbnail));
                // The same crash bytes go to the original and to its s-prefixed front file. The
                // loader pairs them and lists only the original, so s0000001.MOV never appears in
                // files.
                var movie = rec.Write("00000001.MOV", crash);
                var front = rec.Write("s0000001.MOV", crash);
                // The LOG carries the movie's number. The assertions expect its RNO and fixes on
                // 00000001.MOV, while 00000002.MOV, which has no LOG, gets null Locations.
                rec.Write("00000001.LOG", Recordings.Log);
                rec.Write("00000002.MOV", parking);
                // A MOV with no udta/TAGS box. With the JPG that lacks a maker note and the
                // text-only JPG, it makes the three expected error messages, and none of the three
                // is catalogued.
                var noTags = rec.Write("00000003.MOV", Recordings.Mov(null));
                rec.Write("00000004.JPG", Recordings.ExifJpeg(Recordings.MakerNote(8, 3, Stitch)));
                var noMakerNote = rec.Write("00000005.JPG", Recordings.ExifJpeg(null));
                // A front file whose original 00000006.MOV is absent; it is checked at the end.
                rec.Write("s0000006.MOV", parking);
                var corrupt = rec.Write("00000007.JPG", "not a picture");

                List<string> errorMessages;
                // Load only parses, and nothing is catalogued until InsertFiles. FindFiles(-1, -1,
                // -1) reads every row back, ordered by name so the indexes below are fixed.
                var loaded = FileLoader.Load(rec.Folder, out errorMessages, CancellationToken.None);
                DBManager.InitDatabase();
                Assert.True(DBManager.InsertFiles(loaded, CancellationToken.None));
                var files = DBManager.FindFiles(-1, -1, -1).OrderBy(f => f.FileName).ToList();

                Assert.True(errorMessages.Count == 3, string.Join("\n", errorMessages));
                // Only the MOV without TAGS is pinned to the first position; the other two
                // messages may come in any order.
                Assert.Contains(noTags, errorMessages[0]);
                Assert.Contains(errorMessages, message => message.Contains(noMakerNote));
                Assert.Contains(errorMessages, message => message.Contains(corrupt));
                // The LOG is not a row, and the paired front file s0000001.MOV is absent, while
                // the unpaired s0000006.MOV stays.
                Assert.Equal(new[] { "00000001.MOV", "00000002.MOV", "00000004.JPG", "s0000006.MOV" }, files.Select(f => f.FileName));

                var m = files[0];
                Assert.Equal(movie, m.FilePath);
                Assert.Equal((int)FileType.MOVIE, m.FileType);
                Assert.Equal((int)MovieType.Original, m.MovieType);
                Assert.Equal((int)RecType.CRASH, m.RecType);
                Assert.Equal((int)CameraMode.ACTION, m.CameraMode);
                Assert.Equal((int)RotateType.Rotate90, m.RotateType);
                // The TAGS start time is UTC; the catalogue gives dates back in local time.
                Assert.Equal(Utc(2, 40, 0).ToLocalTime(), m.RecDate);
                // Mov writes mvhd with duration 7200 at timescale 600: 7200 / 600 = 12 s = 12000
                // ms.
                Assert.Equal(12000, m.PlaybackDurationMillis);
                // The video track is 5760x2880, and Resolution is expected to be its height.
                Assert.Equal(2880, m.Resolution);
                // From the LOG's RNO=123 line.
                Assert.Equal(123, m.RNONumber);
                Assert.Equal("s0000001.MOV", m.FrontFileName);
                Assert.Equal(front, m.FrontFilePath);
                // Read back from the big-endian floats that Tags writes after camera mode, rotate
                // type and tag.
                Assert.Equal(Stitch, m.StitchParameters);
                using (var thumb = m.Thumb)
                {
                    // Action mode keeps the right (blue) square.
                    Assert.Equal(new Size(160, 160), thumb.Size);
                    Assert.True(IsBlue(thumb.GetPixel(80, 80)));
                }

                // The LOG has three RMC lines and one GGA line. Only the RMC lines become
                // locations, in file order.
                Assert.Equal(3, m.Locations.Count);
                var south = m.Locations[0];
                // 3530.600 S is 35 degrees plus 30.6 minutes: 35 + 30.6/60 = 35.51, negated for
                // south. Likewise 13945.000 W gives -(139 + 45/60) = -139.75.
                Assert.Equal(-35.51, south.Lat.Value, 4);
                Assert.Equal(-139.75, south.Lon.Value, 4);
                Assert.Equal(12.5, south.Speed);
                Assert.Equal(Utc(2, 40, 0).ToLocalTime(), south.TimeStamp);
                // The line with status V keeps its time but yields null position and speed.
                var voidFix = m.Locations[1];
                Assert.Null(voidFix.Lat);
                Assert.Null(voidFix.Lon);
                Assert.Null(voidFix.Speed);
                Assert.Equal(Utc(2, 40, 1).ToLocalTime(), voidFix.TimeStamp);
                var north = m.Locations[2];
                Assert.Equal(35.51, north.Lat.Value, 4);
                Assert.Equal(139.75, north.Lon.Value, 4);
                // The fractional seconds of 024002.50 survive as 2.5.
                Assert.Equal(Utc(2, 40, 2.5).ToLocalTime(), north.TimeStamp);

                // The LOG's dot decimals read the same under a culture with a decimal comma.
                var culture = Thread.CurrentThread.CurrentCulture;
                // Under de-DE a comma is the decimal separator, so culture-dependent parsing would
                // read 3530.600 or 12.5 differently. The reloaded locations must equal the first
                // load exactly.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                try
                {
                    var again = FileLoader.Load(rec.Folder, out errorMessages, CancellationToken.None).First(f => f.FileName == "00000001.MOV");
                    var first = loaded.First(f => f.FileName == "00000001.MOV");
                    Assert.Equal(first.Locations.Select(l => (l.Lat, l.Lon, l.Speed, l.TimeStamp)), again.Locations.Select(l => (l.Lat, l.Lon, l.Speed, l.TimeStamp)));
                }
                finally
                {
                    // Restored in finally so that a failing assertion does not leave later tests
                    // running under the German culture.
                    Thread.CurrentThread.CurrentCulture = culture;
                }

                var p = files[1];
                Assert.Equal((int)RecType.GENERAL, p.RecType);
                Assert.Equal((int)CameraMode.PARKING, p.CameraMode);
                // The parking TAGS start time is 60 s after the crash one, hence 02:41:00.
                Assert.Equal(Utc(2, 41, 0).ToLocalTime(), p.RecDate);
                Assert.Null(p.FrontFileName);
                // This recording has no LOG, so Locations is null rather than empty.
                Assert.Null(p.Locations);
                using (var thumb = p.Thumb)
                {
                    // Parking mode keeps the left (red) square of the 320x160 thumbnail, the
                    // opposite of action mode.
                    Assert.True(IsRed(thumb.GetPixel(80, 80)));
                }

                var picture = files[2];
                Assert.Equal((int)FileType.PICTURE, picture.FileType);
                Assert.Equal((int)RecType.NONE, picture.RecType);
                // MakerNote(8, 3, Stitch) writes rotate value 8 at offset 58 and mode 3 at offset
                // 70, and the loader is expected to read these as Rotate270 and CIRCUIT.
                Assert.Equal((int)CameraMode.CIRCUIT, picture.CameraMode);
                Assert.Equal((int)RotateType.Rotate270, picture.RotateType);
                // From the EXIF ImageDescription "Trip".
                Assert.Equal("Trip", picture.Title);
                // Built from the GPS date stamp plus the GPS time rationals 2, 40, 30.
                Assert.Equal(Utc(2, 40, 30).ToLocalTime(), picture.RecDate);
                Assert.Null(picture.PlaybackDurationMillis);
                // ExifJpeg embeds a 64x32 JPEG, so 32 is its height, just as 2880 is the movie's
                // height.
                Assert.Equal(32, picture.Resolution);
                Assert.Equal(Stitch, picture.StitchParameters);
                Assert.Equal(new Size(160, 160), picture.Thumb.Size);
                var fix = Assert.Single(picture.Locations);
                // The GPS rationals 35/1, 30/1, 36/1 give 35 + 30/60 + 36/3600 = 35.51. 139 45' 0"
                // with reference W gives -139.75.
                Assert.Equal(35.51, fix.Lat.Value, 4);
                Assert.Equal(-139.75, fix.Lon.Value, 4);
                Assert.Equal(40, fix.Speed);
                Assert.Equal(Utc(2, 40, 30).ToLocalTime(), fix.TimeStamp);

                // A front file without its original is listed on its own, cropped in the middle.
                var lone = files[3];
                Assert.Equal((int)MovieType.Front, lone.MovieType);
                using (var thumb = lone.Thumb)
                {
                    // The middle 160 pixels of the 320-wide thumbnail span 80 to 240, with the
                    // red/blue seam at 160. That seam lands at x 80 of the square, so the left
                    // side is red and the right side blue.
                    Assert.True(IsRed(thumb.GetPixel(20, 80)));
                    Assert.True(IsBlue(thumb.GetPixel(140, 80)));
                }
            }
        }

        /// <summary>
        /// Builds a row directly, skipping FileLoader, so the category and delete tests control
        /// type, tag and mode exactly.
        /// </summary>
        static FileData Row(string name, FileType type, RecType tag, CameraMode mode) => new FileData
        {
            FileType = (int)type, RecType = (int)tag, CameraMode = (int)mode, RotateType = 1,
            FileName = name, FilePath = "/rec/" + name
        };

        [Fact]
        public void Each_category_finds_its_files()
        {
            // The exact name lists below rely on InitDatabase leaving no rows from other tests.
            DBManager.InitDatabase();
            DBManager.InsertFiles(new List<FileData>
            {
                Row("drive", FileType.MOVIE, RecType.GENERAL, CameraMode.DRIVE),
                Row("parking", FileType.MOVIE, RecType.GENERAL, CameraMode.PARKING),
                Row("crash", FileType.MOVIE, RecType.CRASH, CameraMode.ACTION),
                Row("manual", FileType.MOVIE, RecType.MANUAL, CameraMode.CIRCUIT),
                Row("picture", FileType.PICTURE, RecType.NONE, CameraMode.PARKING),
            });

            // MainWindowViewModel's templates, then "All" and "Picture", which leave Mode at its default.
            var expected = new List<(Category category, string[] names)>
            {
                (new Category { Type = FileType.MOVIE, Tag = RecType.GENERAL, Mode = CameraMode.NONE }, new[] { "drive" }),
                (new Category { Type = FileType.MOVIE, Tag = RecType.CRASH, Mode = CameraMode.NONE }, new[] { "crash" }),
                (new Category { Type = FileType.MOVIE, Tag = RecType.GENERAL, Mode = CameraMode.PARKING }, new[] { "parking" }),
                (new Category { Type = FileType.MOVIE, Tag = RecType.CRASH, Mode = CameraMode.PARKING }, new string[0]),
                (new Category { Type = FileType.MOVIE, Tag = RecType.MANUAL, Mode = CameraMode.NONE }, new[] { "manual" }),
                (new Category { Type = FileType.NONE, Tag = RecType.NONE }, new[] { "crash", "drive", "manual", "parking", "picture" }),
                (new Category { Type = FileType.PICTURE, Tag = RecType.NONE }, new[] { "picture" }),
            };
            // By these expectations, a movie category with Mode NONE excludes parking-mode movies:
            // GENERAL finds drive but not parking. The NONE and PICTURE type categories ignore
            // mode, so the parking-mode picture still appears.
            foreach (var (category, names) in expected)
            {
                var found = DBManager.FindFiles((int)category.Type, (int)category.Tag, (int)category.Mode);
                // Names are sorted before comparing, since the order FindFiles returns is not part
                // of the check.
                Assert.Equal(names, found.Select(f => f.FileName).OrderBy(n => n));
            }
        }

        [Fact]
        public void DeleteFiles_removes_rows_and_rolls_back_when_an_id_is_missing()
        {
            DBManager.InitDatabase();
            var first = Row("first", FileType.MOVIE, RecType.GENERAL, CameraMode.DRIVE);
            // first carries a location, so the delete also covers a file that has stored
            // locations.
            first.Locations = new List<LocationData> { new LocationData { Lat = 1, Lon = 2 } };
            var second = Row("second", FileType.MOVIE, RecType.GENERAL, CameraMode.DRIVE);
            DBManager.InsertFiles(new List<FileData> { first, second });

            // InsertFiles fills in each Id, which is why first.Id can be used here.
            Assert.True(DBManager.DeleteFiles(new List<int> { first.Id }));
            Assert.Equal(new[] { second.Id }, DBManager.FindFiles(-1, -1, -1).Select(f => f.Id));

            // second.Id + 100 does not exist, so the call fails as a whole: it returns false, and
            // second, which did exist, is still there.
            Assert.False(DBManager.DeleteFiles(new List<int> { second.Id, second.Id + 100 }));
            Assert.Equal(new[] { second.Id }, DBManager.FindFiles(-1, -1, -1).Select(f => f.Id));
        }

        [Fact]
        public void MpegUtils_reports_nothing_for_missing_empty_boxless_or_truncated_files()
        {
            using (var rec = new Recordings())
            {
                var paths = new[]
                {
                    Path.Combine(rec.Folder, "missing.MOV"),
                    rec.Write("empty.MOV", new byte[0]),
                    rec.Write("text.MOV", "not a movie at all, just some text"),
                    // ftyp, the moov header and the first 12 bytes of mvhd.
                    rec.Write("cut.MOV", Recordings.Mov(null).Take(40).ToArray()),
                };
                // Each broken input must give zero duration, zero frame size and recKind -1
                // without throwing. A path that does not exist is included too.
                foreach (var path in paths)
                {
                    var mpeg = new MpegUtils(path);
                    Assert.Equal(0, mpeg.getDuration());
                    Assert.Equal(0, mpeg.GetFrameSize());
                    Assert.Equal(-1, mpeg.parseTags().recKind);
                }
            }
        }

        [Fact]
        public void Load_reads_a_recording_larger_than_2_GB()
        {
            using (var rec = new Recordings())
            {
                // The same crash MOV as the first test, then extended to 2500000000 bytes, a
                // length above int.MaxValue (2147483647).
                var path = rec.Write("00000001.MOV", Recordings.Mov(Recordings.Tags(1500000000, 1, 2, 6, true, Stitch, Recordings.Jpeg(320, 160))));
                // A sparse tail takes no disk space.
                using (var file = new FileStream(path, FileMode.Open)) file.SetLength(2500000000L);

                List<string> errorMessages;
                // Only this MOV is in the folder, so exactly one FileData must come back, with the
                // same tag, duration and resolution as in the small case.
                var movie = Assert.Single(FileLoader.Load(rec.Folder, out errorMessages, CancellationToken.None));
                Assert.Equal((int)RecType.CRASH, movie.RecType);
                Assert.Equal(12000, movie.PlaybackDurationMillis);
                Assert.Equal(2880, movie.Resolution);
            }
        }

        [Fact]
        public void Load_with_a_cancelled_token_throws_OperationCanceledException()
        {
            using (var rec = new Recordings())
            {
                rec.Write("00000001.MOV", Recordings.Mov(null));
                List<string> errorMessages;
                // The token is already cancelled when Load starts, so Load must throw instead of
                // returning a list.
                Assert.Throws<OperationCanceledException>(() => FileLoader.Load(rec.Folder, out errorMessages, new CancellationToken(true)));
            }
        }
    }
}
