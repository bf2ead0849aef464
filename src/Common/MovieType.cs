/*
 * Two movie kinds, Original and Front, numbered zero and one.
 */
namespace QuaroTia.Common
{
    public enum MovieType
    {
        Original = 0,
        Front = 1
    }
}
