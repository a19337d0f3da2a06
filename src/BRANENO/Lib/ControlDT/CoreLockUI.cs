
/*
 * Holds a lock flag with one saved slot: Lock with isContinue remembers the prior state and UnLock
 * with isContinue restores it, so a second continued Lock overwrites the saved state.
 */
namespace BRANENO.Lib.ControlDT
{
    public class CoreLockUI
    {
        public bool IsLock;
        private bool BackState;
        public void Lock(bool isContinue = false)
        {
            if (isContinue)
            {
                BackState = IsLock;
            }
            IsLock = true;
        }
        public void UnLock(bool isContinue = false)
        {
            if (isContinue)
            {
                IsLock = BackState;
            }
            else
            {
                IsLock = false;
            }
        }
    }
}
