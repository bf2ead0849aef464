/*
 * Player file kinds; unlike Common.FileType, Unknown here is 2, not -1.
 */
namespace QuaroTia.Player
{
    // File Type
    public enum FileType
    {
        Movie = 0,
        Photo = 1,
        Unknown = 2,
    };
}
