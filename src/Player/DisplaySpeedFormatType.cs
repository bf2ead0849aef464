/*
 * Speed display formats, with Unknown as zero and two units after it.
 */
namespace QuaroTia.Player
{
    public enum DisplaySpeedFormatType
    {
        Unknown = 0,
        DisplaySpeedFormatKph = 1,
        DisplaySpeedFormatMph = 2
    }
}
