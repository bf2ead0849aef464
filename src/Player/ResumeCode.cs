/*
 * Resume codes, with None as zero and EndOfPlaylist as one.
 */
namespace QuaroTia.Player
{
    public enum ResumeCode {
        None = 0,
        EndOfPlaylist = 1,
    }
}
