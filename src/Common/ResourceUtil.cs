/*
 * Looks up strings and objects by key in the generated Languages and Resources classes, passing
 * each class's Culture property.
 */
namespace QuaroTia.Common {
    using QuaroTia.Properties;

    /// <summary>
    /// リソースをキー名で取得するユーティリティ
    /// </summary>
    public static class ResourceUtil {
        /// <summary>
        /// 言語リソースの文字列
        /// </summary>
        public static string GetLanguagesResource(string key) {
            // ResourceManager returns null for an unknown key, and a null Culture means the
            // current UI culture.
            return Languages.ResourceManager.GetString(key, Languages.Culture);
        }

        /// <summary>
        /// Resourcesのオブジェクト
        /// </summary>
        public static object GetResourcesResource(string name) {
            return Resources.ResourceManager.GetObject(name, Resources.Culture);
        }
    }
}
