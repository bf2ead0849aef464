/*
 * Flags telling whether an encoder can produce 4K or FHD output.
 */
namespace QuaroTia.Player
{
    public struct EncoderCapability
    {
        public bool canEncode4K;
        public bool canEncodeFHD;
    };
}
