/*
 * Disable, Enable and Require numbered 0 to 2; Disable is the default value.
 */
namespace BRANENO.Vp.Score
{
    public enum OrSkeleton
    {
        Disable = 0,
        Enable  = 1,
        Require = 2
    }
}
