/*
 * Round-trips two user settings through storage. After the folder and date format are set,
 * Settings.Default.Reload rereads the stored values, so passing asserts show the setters saved
 * them; setting null afterwards must clear the folder.
 */
using System.IO;
using QuaroTia.Common;
using QuaroTia.Player;
using QuaroTia.Properties;
using Xunit;

namespace QuaroTia.Tests
{
    public class UserSettingsTests
    {
        [Fact]
        public void StoredFolderAndDateFormatSurviveAReloadAndNullClearsTheFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "recordings");
            try
            {
                UserSettings.SetLastSelectedFolderPath(folder);
                UserSettings.SetDisplayDateFormat(DisplayDateFormatType.DisplayDateFormatMdy);
                Settings.Default.Reload();

                Assert.Equal(folder, UserSettings.GetLastSelectedFolderPath());
                Assert.Equal(DisplayDateFormatType.DisplayDateFormatMdy, UserSettings.GetDisplayDateFormat());

                UserSettings.SetLastSelectedFolderPath(null);
                Settings.Default.Reload();

                Assert.True(string.IsNullOrEmpty(UserSettings.GetLastSelectedFolderPath()));
            }
            finally
            {
                // Put back a cleared folder and Ymd so this test's values do not stay stored for
                // later runs.
                UserSettings.SetLastSelectedFolderPath(null);
                UserSettings.SetDisplayDateFormat(DisplayDateFormatType.DisplayDateFormatYmd);
            }
        }
    }
}
