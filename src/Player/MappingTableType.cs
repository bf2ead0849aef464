/*
 * Kinds of mapping table, numbered zero to four, with Original as zero.
 */
namespace QuaroTia.Player
{
    public enum MappingTableType
    {
        Original = 0,
        TwinCut  = 1,
        Panorama = 2,
        AngleCut = 3,
        CircleIn = 4,
    };

}
