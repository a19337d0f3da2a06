/*
 * Get, Set and Restore numbered 0 to 2; Get is the default value.
 */
namespace BRANENO.Vp.Score
{
    public enum OrFunc
    {
        Get     = 0,
        Set     = 1,
        Restore = 2
    }
}
