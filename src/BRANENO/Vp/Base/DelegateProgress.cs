/*
 * Callback signature that reports progress as a single integer percentage.
 */
namespace BRANENO.Vp.Base
{
    public delegate void DelegateProgress(int percent);
}
