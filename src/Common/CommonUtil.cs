/*
 * Static helpers for a WPF application. They provide a per-user folder under the local application
 * data folder, named after the running assembly and created on demand, and a check of the primary
 * screen against the main window size kept in settings. They also provide a Windows version test
 * and a visual-tree search for elements of one exact type at a given depth of matches. The generic
 * search calls the type-based one and only casts its results, so both give null when nothing is
 * found.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Reflection;
using System.Windows;
using System.Windows.Media;

namespace QuaroTia.Common {
    /**
     * 共通ユーティリティクラス
     */
    public class CommonUtil {
        /// <summary>
        /// アプリケーション情報ディレクトリのパスの取得
        /// </summary>
        /// <returns></returns>
        public static string GetAppDirectoryPath() {
            var applicationName = Assembly.GetExecutingAssembly().GetName().Name;
            var dir = System.IO.Path.Combine(
                Environment.GetFolderPath(
                    Environment.SpecialFolder.LocalApplicationData
                ), applicationName
            );

            // CreateDirectory also makes any missing parent folders, so callers can write into the
            // returned path at once.
            if (!System.IO.Directory.Exists(dir)) {
                System.IO.Directory.CreateDirectory(dir);
            }
            return dir;
        }

        /// <summary>
        /// メインウィンドウのサイズをを表示可能か
        /// </summary>
        /// <returns>メインの表示が可能であれば</returns>
        public static bool CheckScreenSize() {
            var isWide = Properties.Settings.Default.EnablePhase2Controls;
            var mainWidth = Properties.Settings.Default.MainWindowWidthNarrow;
            var mainHeight = Properties.Settings.Default.MainWindowHeight;
            // When the phase 2 controls setting is on, the wide width replaces the narrow one; the
            // height setting is the same for both layouts.
            if (isWide) {
                mainWidth = Properties.Settings.Default.MainWindowWidthWide;
            }
            // Failing either dimension is enough to return false; SystemParameters reports
            // device-independent units, so the settings are compared in those units.
            if (SystemParameters.PrimaryScreenWidth < mainWidth || SystemParameters.PrimaryScreenHeight < mainHeight) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// OSがWindows 8以降を実行しているかどうかを取得する
        /// </summary>
        /// <returns>
        /// Windows 8以降を実行している場合はTrue
        /// それ以外はFalse</returns>
        public static bool IsWin8OrMore() {
            OperatingSystem os = Environment.OSVersion;
            // Windows 8 reports version 6.2, so 6.2 and up or any major above 6 passes; for
            // example 6.1 fails and 10.0 passes.
            if (os.Version.Major > 6 || ((os.Version.Major == 6) && (os.Version.Minor >= 2))) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 子孫ビジュアル要素を走査して取得する
        /// </summary>
        /// <param name="origin">起点</param>
        /// <param name="descendantType">取得する型</param>
        /// <param name="descendantLevel">取得するビジュアルの階層数</param>
        /// <returns>起点から取得した型、階層のビジュアル要素</returns>
        public static DependencyObject[] FindDescendantObject(
            DependencyObject origin, Type descendantType, uint descendantLevel = 1) {

            int childrenCount = VisualTreeHelper.GetChildrenCount(origin);
            var descendantObjecets = new List<DependencyObject>();
            for (int i = 0; i < childrenCount; i++) {
                var child = VisualTreeHelper.GetChild(origin, i);
                // The comparison is on the exact runtime type, so subclasses of descendantType are
                // not matched.
                if (child.GetType() == descendantType) {
                    descendantObjecets.Add(child);
                }
            }
            if (descendantObjecets.Count != 0) {
                // Each level of matches counts once: with level 2 the matched children are not
                // returned but searched in turn, and the first of them that yields any result
                // wins.
                if (--descendantLevel == 0) {
                    return descendantObjecets.ToArray();
                }
                foreach (var item in descendantObjecets) {
                    var target = FindDescendantObject(item, descendantType, descendantLevel);
                    if (target != null) {
                        return target;
                    }
                }
                return null;
            }
            // With no match among the children, every child is searched with the level unchanged,
            // so elements of other types in between don't count toward the depth.
            for (int i = 0; i < childrenCount; i++) {
                var target = FindDescendantObject(VisualTreeHelper.GetChild(origin, i), descendantType, descendantLevel);
                if (target != null) {
                    return target;
                }
            }
            return null;
        }

        /// <summary>
        /// 子孫ビジュアル要素を走査して取得する
        /// </summary>
        /// <param name="origin">起点</param>
        /// <param name="descendantLevel">取得するビジュアルの階層数</param>
        /// <returns>起点から取得した型、階層のビジュアル要素</returns>
        public static T[] FindDescendantObject<T>(DependencyObject origin, uint descendantLevel = 1) {
            var target = FindDescendantObject(origin, typeof(T), descendantLevel);
            if (target == null) {
                return null;
            }
            var result = new List<T>();
            foreach (var item in target) {
                // The cast goes through object because T has no constraint tying it to
                // DependencyObject.
                result.Add((T)(object)item);
            }
            return result.ToArray();
        }
    }

}
