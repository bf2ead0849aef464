/*
 * Player service results: zero means no error, and negative values mark failures.
 */
namespace QuaroTia.Player
{
    public enum ServiceError
    {
        NoError = 0,             // S_OK
        MediaFoundationError = -2,
        CodecError = -3,
    };
}
