/*
 * A named file-list filter that combines a recording type, a file type and a camera mode.
 */
using QuaroTia.Common;

namespace QuaroTia.Models
{
    /// <summary>
    /// ファイルリストの絞り込みカテゴリ
    /// </summary>
    public class Category
    {
        public string Name { get; set; }
        public RecType Tag { get; set; }
        public FileType Type { get; set; }
        public CameraMode Mode { get; set; }
    }
}
