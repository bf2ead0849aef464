/*
 * Root of the shown folder tree, with NONE as -1.
 */
namespace QuaroTia.Common {
    /// <summary>
    /// HDDツリー表示（ディレクトリツリー最上部）の種別
    /// </summary>
    public enum DisplayRootFolder {
        NONE = -1,
        DESKTOP = 0,
        MYCOMPUTER = 1,
    }
}
