/*
 * Level identifiers numbered from 0; Count equals the number of levels.
 */
namespace GameMainLoop
{
    public enum Levels
    {
        sp_001_lvl_001 = 0,
        sp_001_lvl_002 = 1,
        sp_001_lvl_003 = 2,
        Count
    }
}
