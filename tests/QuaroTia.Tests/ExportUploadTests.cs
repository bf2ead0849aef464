/*
 * Tests two steps before an export or upload. ExportTests builds small MP4 files in memory with
 * the Recordings helpers and runs MovieTagInjection on a copy on disk. Find and Child then walk
 * the output box by box to check where the spherical uuid box lands and that the chunk offsets
 * still reach the same media bytes. YouTubeSignInTests moves any real token folder aside for each
 * test, writes token files and issue times, and checks YouTubeUpLoader's expiry checks, Init and
 * upload events. Dispose then restores the folder and the saved sign-in settings.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using QuaroTia.Common;
using QuaroTia.Models.MediaInfo;
using QuaroTia.Models.Repository;
using QuaroTia.Properties;
using QuaroTia.Utils;
using Xunit;
using static QuaroTia.Tests.Recordings;

namespace QuaroTia.Tests
{
    /// <summary>The spherical metadata written before an export or upload.</summary>
    public class ExportTests
    {
        /// <summary>
        /// The first 10 bytes are the sound chunk and the next 10 the video chunk; the tests read
        /// 10 bytes at each offset and compare them with these runs.
        /// </summary>
        static readonly byte[] Media = Ascii("AUDIO-0123VIDEO-4567");

        /// <summary>
        /// Reverses the four bytes so that BitConverter, on a little-endian machine, reads the
        /// big-endian integers used in MP4 headers and tables.
        /// </summary>
        static int ReadBE(byte[] data, int at) => BitConverter.ToInt32(data.Skip(at).Take(4).Reverse().ToArray(), 0);

        /// <summary>Position of the index-th child box of the given type between start and end, or -1.</summary>
        static int Find(byte[] data, int start, int end, string type, int index = 0)
        {
            // Steps from sibling to sibling by each box's 32-bit size while a full 8-byte header
            // fits before end. Because of &&, index is decremented only on a type match, so index
            // 1 returns the second box of that type.
            for (int at = start; at + 8 <= end; at += ReadBE(data, at))
            {
                if (Encoding.ASCII.GetString(data, at + 4, 4) == type && index-- == 0) return at;
            }
            return -1;
        }

        /// <summary>
        /// Each type is searched inside the previous box's payload, from past its 8-byte header to
        /// its end.
        /// </summary>
        static int Child(byte[] data, int parent, params string[] path)
        {
            foreach (var type in path) parent = Find(data, parent + 8, parent + ReadBE(data, parent), type);
            return parent;
        }

        /// <summary>ftyp, moov (sound trak with co64, video trak with stco) and mdat, in the given order.</summary>
        static byte[] Mp4(bool mdatFirst)
        {
            // The sound trak's co64 points at mediaAt, where AUDIO-0123 starts, and the video
            // trak's stco points at mediaAt + 10, where VIDEO-4567 starts.
            Func<int, byte[]> moov = mediaAt => Box("moov", Mvhd(1000, 2000),
                Trak("soun", 0, 0, Co64(mediaAt)), Trak("vide", 1920, 960, Stco(mediaAt + 10)));
            var mdat = Box("mdat", Media);
            // at is where the media bytes start: the boxes before mdat plus mdat's 8-byte header.
            // moov(0) is built only to measure its length; for example, a 24-byte ftyp and a
            // 500-byte moov give 532.
            int at = mdatFirst ? Ftyp().Length + 8 : Ftyp().Length + moov(0).Length + 8;
            return mdatFirst ? Cat(Ftyp(), mdat, moov(at)) : Cat(Ftyp(), moov(at), mdat);
        }

        static byte[] Inject(Recordings rec, byte[] input, out bool ok)
        {
            var output = Path.Combine(rec.Folder, "out.mp4");
            File.Delete(output);
            // The earlier File.Delete means a refused injection gives null here, not output left
            // by a previous call.
            ok = new MovieTagInjection { filePath = rec.Write("in.mp4", input) }.Injection(MovieTagInjection.StereoMode.Mono, output);
            return File.Exists(output) ? File.ReadAllBytes(output) : null;
        }

        [Fact]
        public void Injection_appends_spherical_uuid_to_the_video_trak_and_moves_chunk_offsets()
        {
            using (var rec = new Recordings())
            {
                var input = Mp4(false);
                bool ok;
                var output = Inject(rec, input, out ok);
                Assert.True(ok);

                int moovIn = Find(input, 0, input.Length, "moov"), moovOut = Find(output, 0, output.Length, "moov");
                // Index 1 selects the second trak, which is the video track in both files.
                int trakIn = Find(input, moovIn + 8, moovIn + ReadBE(input, moovIn), "trak", 1);
                int trakOut = Find(output, moovOut + 8, moovOut + ReadBE(output, moovOut), "trak", 1);
                int uuid = Find(output, trakOut + 8, trakOut + ReadBE(output, trakOut), "uuid");
                int uuidSize = ReadBE(output, uuid);
                Assert.Equal(trakOut + ReadBE(output, trakOut), uuid + uuidSize);
                Assert.Equal(new byte[] { 0xff, 0xcc, 0x82, 0x63, 0xf8, 0x55, 0x4a, 0x93, 0x88, 0x14, 0x58, 0x7a, 0x02, 0x52, 0x1f, 0xdd },
                    output.Skip(uuid + 8).Take(16));
                // The XML follows the 8-byte header and the 16-byte id, so it starts at uuid + 24
                // and is uuidSize - 24 bytes long.
                var xml = Encoding.UTF8.GetString(output, uuid + 24, uuidSize - 24);
                Assert.Contains("<GSpherical:ProjectionType>equirectangular</GSpherical:ProjectionType>", xml);
                Assert.Contains("<GSpherical:StereoMode>mono</GSpherical:StereoMode>", xml);

                // trak, moov and the whole file each grow by exactly the uuid box's size, so the
                // box was added and nothing else changed length.
                Assert.Equal(ReadBE(input, trakIn) + uuidSize, ReadBE(output, trakOut));
                Assert.Equal(ReadBE(input, moovIn) + uuidSize, ReadBE(output, moovOut));
                Assert.Equal(input.Length + uuidSize, output.Length);

                // Both the sound track's co64 and the video track's stco follow the media.
                int co64 = Child(output, Find(output, moovOut + 8, output.Length, "trak"), "mdia", "minf", "stbl", "co64");
                int stco = Child(output, trakOut, "mdia", "minf", "stbl", "stco");
                // stco's first 32-bit offset comes after the 8-byte header, 4 bytes of version and
                // flags and a 4-byte count, so it is at +16. co64 stores 64-bit big-endian offsets
                // at +16, so their low half is at +20.
                int audioAt = ReadBE(output, co64 + 20), videoAt = ReadBE(output, stco + 16);
                // Since moov comes before mdat, the media moves by the uuid size; for example,
                // mdat at 532 and a 300-byte box give 532 + 8 + 300 = 840.
                Assert.Equal(Find(input, 0, input.Length, "mdat") + 8 + uuidSize, audioAt);
                Assert.Equal("AUDIO-0123", Encoding.ASCII.GetString(output, audioAt, 10));
                Assert.Equal("VIDEO-4567", Encoding.ASCII.GetString(output, videoAt, 10));
                Assert.Equal(Box("mdat", Media), output.Skip(output.Length - Media.Length - 8));
            }
        }

        [Fact]
        public void Injection_keeps_offsets_before_moov_and_refuses_files_without_moov_or_video()
        {
            using (var rec = new Recordings())
            {
                bool ok;
                // With mdat ahead of moov, growing moov moves no media, so the unchanged video
                // offset must still reach VIDEO-4567.
                var output = Inject(rec, Mp4(true), out ok);
                Assert.True(ok);
                int moov = Find(output, 0, output.Length, "moov");
                int stco = Child(output, Find(output, moov + 8, output.Length, "trak", 1), "mdia", "minf", "stbl", "stco");
                Assert.Equal("VIDEO-4567", Encoding.ASCII.GetString(output, ReadBE(output, stco + 16), 10));

                Assert.Null(Inject(rec, Cat(Ftyp(), Box("mdat", Media)), out ok));
                Assert.False(ok);

                var soundOnly = Cat(Ftyp(), Box("moov", Mvhd(1000, 2000), Trak("soun", 0, 0, Co64(0))), Box("mdat", Media));
                Assert.Null(Inject(rec, soundOnly, out ok));
                Assert.False(ok);
            }
        }
    }

    /// <summary>When the stored YouTube sign-in counts as valid, when Init drops it, and how an
    /// upload with it ends.</summary>
    public class YouTubeSignInTests : IDisposable
    {
        static readonly string TokenFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "QuaroTia", YouTubeUpLoader.GOOGLE_TOKEN_DIRECTORY);

        /// <summary>
        /// xUnit creates an instance for each test and disposes it afterwards, so these fields hold
        /// the settings from before each test for Dispose to write back.
        /// </summary>
        readonly int appVersion = Settings.Default.AppVersion;
        readonly string accountName = Settings.Default.YoutubeAccountName;
        readonly DateTime accountIssued = UserSettings.GetYoutubeAccountIssued();
        readonly DateTime refreshIssued = UserSettings.GetYoutubeRefreshIssued();

        public YouTubeSignInTests()
        {
            if (Directory.Exists(TokenFolder)) Directory.Move(TokenFolder, TokenFolder + ".kept-by-tests");
        }

        public void Dispose()
        {
            // The test's folder is deleted first because Directory.Move throws when the target
            // already exists.
            if (Directory.Exists(TokenFolder)) Directory.Delete(TokenFolder, true);
            if (Directory.Exists(TokenFolder + ".kept-by-tests")) Directory.Move(TokenFolder + ".kept-by-tests", TokenFolder);
            Settings.Default.AppVersion = appVersion;
            Settings.Default.Save();
            UserSettings.SetYoutubeAccountName(accountName);
            UserSettings.SetYoutubeAccountIssued(accountIssued);
            UserSettings.SetYoutubeRefreshIssued(refreshIssued);
        }

        static void SignIn(TimeSpan accountAge, TimeSpan refreshAge)
        {
            Directory.CreateDirectory(TokenFolder);
            // The name is that of a Google FileDataStore entry for a TokenResponse under the key
            // "user"; these checks rely only on the file being there and on the issue times.
            File.WriteAllText(Path.Combine(TokenFolder, "Google.Apis.Auth.OAuth2.Responses.TokenResponse-user"), "{}");
            UserSettings.SetYoutubeAccountName("driver");
            UserSettings.SetYoutubeAccountIssued(DateTime.UtcNow - accountAge);
            UserSettings.SetYoutubeRefreshIssued(DateTime.UtcNow - refreshAge);
        }

        [Fact]
        public void Expiry_checks_follow_the_token_file_and_the_issue_times()
        {
            // Without a token both report true, as the program reads "nothing to renew".
            UserSettings.SetYoutubeAccountIssued(DateTime.UtcNow.AddDays(-40));
            UserSettings.SetYoutubeRefreshIssued(DateTime.UtcNow.AddDays(-40));
            // The constructor moved any token folder away, so no token exists here, even though
            // both issue times are 40 days old.
            Assert.True(YouTubeUpLoader.IsYoutubeAccountExpired());
            Assert.True(YouTubeUpLoader.IsYoutubeRefreshExpired());

            // With a token, true means still valid: 28 days for the account, 1 day for the refresh.
            SignIn(TimeSpan.FromDays(27), TimeSpan.FromHours(23));
            // 27 days is under the 28-day account limit and 23 hours under the 1-day refresh
            // limit; 29 days and 25 hours below exceed them.
            Assert.True(YouTubeUpLoader.IsYoutubeAccountExpired());
            Assert.True(YouTubeUpLoader.IsYoutubeRefreshExpired());

            SignIn(TimeSpan.FromDays(29), TimeSpan.FromHours(25));
            Assert.False(YouTubeUpLoader.IsYoutubeAccountExpired());
            Assert.False(YouTubeUpLoader.IsYoutubeRefreshExpired());

            UserSettings.SetYoutubeAccountIssued(default(DateTime));
            UserSettings.SetYoutubeRefreshIssued(default(DateTime));
            // default(DateTime) is year 1, far past both limits, so a token without issue times
            // counts as expired.
            Assert.False(YouTubeUpLoader.IsYoutubeAccountExpired());
            Assert.False(YouTubeUpLoader.IsYoutubeRefreshExpired());
        }

        /// <summary>Uploads with a stored token that needs no sign-in; gives the exception that
        /// UploadFailed reports.</summary>
        static async Task<Exception> Upload(string path)
        {
            Directory.CreateDirectory(TokenFolder);
            File.WriteAllText(Path.Combine(TokenFolder, "Google.Apis.Auth.OAuth2.Responses.TokenResponse-user"),
                "{\"access_token\":\"a\",\"refresh_token\":\"r\",\"expires_in\":3600,\"IssuedUtc\":\"" + DateTime.UtcNow.ToString("o") + "\"}");
            // Completes with the reported exception, or with null on success; TrySetResult lets
            // the first event win and ignores any later one.
            var failed = new TaskCompletionSource<Exception>();
            var uploader = new YouTubeUpLoader();
            uploader.UploadFailed += (sender, e) => failed.TrySetResult(((UploadEventArgs)e).exception);
            uploader.UploadCompleted += (sender, e) => failed.TrySetResult(null);
            uploader.upload(new SNSUpLoader.UploadPrams { filePath = path, title = "Trip" }, CancellationToken.None);
            // Fails if neither event arrives within 60 seconds; once the task has won, Result does
            // not block.
            Assert.Same(failed.Task, await Task.WhenAny(failed.Task, Task.Delay(TimeSpan.FromSeconds(60))));
            return failed.Task.Result;
        }

        [Fact]
        public async Task Upload_reports_a_missing_file_and_reads_one_held_open_by_another_program()
        {
            using (var rec = new Recordings())
            {
                Assert.IsType<FileNotFoundException>(await Upload(Path.Combine(rec.Folder, "missing.MOV")));

                // Another program reading the file lets it be read; the upload then fails on the
                // network or the made-up token, not on opening the file.
                var path = rec.Write("00000001.MOV", Mov(null));
                // This stream reads and shares only reading, so the uploader can open the file
                // alongside it only if it asks for read access alone.
                using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    Assert.IsNotType<IOException>(await Upload(path));
                }
            }
        }

        [Fact]
        public void Init_after_an_app_update_deletes_the_token_and_the_sign_in()
        {
            SignIn(TimeSpan.FromHours(1), TimeSpan.FromHours(1));
            // A stored version one below the current one makes Init treat the start as an app
            // update.
            Settings.Default.AppVersion = ApplicationInfoRepository.Version() - 1;
            Settings.Default.Save();

            YouTubeUpLoader.Init();

            Assert.False(Directory.Exists(TokenFolder));
            Assert.Null(Settings.Default.YoutubeAccountName);
            Assert.Equal(default(DateTime), UserSettings.GetYoutubeAccountIssued());
            Assert.Equal(default(DateTime), UserSettings.GetYoutubeRefreshIssued());
        }

        [Fact]
        public void Init_keeps_a_recent_token_and_deletes_an_expired_account()
        {
            UserSettings.SetAppVersionChangedFlg();
            SignIn(TimeSpan.FromHours(1), TimeSpan.FromHours(1));
            YouTubeUpLoader.Init();
            Assert.True(File.Exists(Path.Combine(TokenFolder, "Google.Apis.Auth.OAuth2.Responses.TokenResponse-user")));
            Assert.Equal("driver", Settings.Default.YoutubeAccountName);

            // A 29-day-old account is past the 28-day limit, so Init deletes the token even though
            // the refresh is only an hour old.
            SignIn(TimeSpan.FromDays(29), TimeSpan.FromHours(1));
            YouTubeUpLoader.Init();
            Assert.False(Directory.Exists(TokenFolder));
            Assert.Equal(default(DateTime), UserSettings.GetYoutubeAccountIssued());
        }
    }
}
