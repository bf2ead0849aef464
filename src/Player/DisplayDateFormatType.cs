/*
 * Date display formats, with Unknown as zero and two formats after it.
 */
namespace QuaroTia.Player
{
    public enum DisplayDateFormatType
    {
        Unknown = 0,
        DisplayDateFormatYmd = 1,
        DisplayDateFormatMdy = 2
    }
}
