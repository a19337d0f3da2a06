/*
 * Six bitmap kinds numbered 0 to 5; Cmp is the default value.
 */
namespace BRANENO.Vp.Score
{
    public enum OrBitmap
    {
        Cmp    = 0, 
        Brs    = 1, 
        Mat    = 2,
        Binary = 3,
        Banner = 4,
        Info   = 5
    }
}
