/*
 * Callbacks an encoder calls to report fractional progress and final success.
 */
namespace QuaroTia.Player
{
    public interface DActionEncoderCallback
    {
        void DActionEncoderCallbackProgress(DActionEncoder encoder, float progress);
        void DActionEncoderCallbackResult(DActionEncoder encoder, bool success);
    };
}
