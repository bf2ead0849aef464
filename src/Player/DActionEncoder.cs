namespace QuaroTia.Player
{
    public abstract class DActionEncoder
    {
        /// <summary>
        /// Encodes the input files into one MP4 at outputFilePath. Returns false when the encoding
        /// could not start; otherwise progress and the result arrive through the callback.
        /// </summary>
        public abstract bool Start(string[] inputFilePaths, string outputFilePath, int width, int height, int gamma, float rotateAngle, DActionEncoderCallback callback);
        /// <summary>
        /// Stops a running encoding. The callback then receives a failed result.
        /// </summary>
        public abstract void Cancel();
        public abstract EncoderCapability Capability { get; }
    }
}
