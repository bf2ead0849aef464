/*
 * Reports the application name from the language resources and the running assembly's version. The
 * version comes both as a three-part string and packed as major*10000 + minor*100 + build, e.g.
 * 1.2.3 gives 10203, the form VersionInfo.GetParsedVersion unpacks.
 */
using System;
using System.Reflection;
using System.Windows;
using QuaroTia.Common;

namespace QuaroTia.Models.Repository
{
    public class ApplicationInfoRepository
    {
        public static string Name()
        {
            return ResourceUtil.GetLanguagesResource("AppName").ToString();
        }

        public static int Version()
        {
            Version ver = Assembly.GetExecutingAssembly().GetName().Version;
            return ver.Major * 10000 + ver.Minor * 100 + ver.Build;
        }

        public static string GetParsedVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
        }
    }
}
