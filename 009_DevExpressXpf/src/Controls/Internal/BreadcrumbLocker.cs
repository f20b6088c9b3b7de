/*
 * Counts nested Lock calls and, while any are still open, stores an action instead of running it.
 * Only one pending action is kept, and it runs when Unlock brings the count back to zero. Between
 * competing actions, the one with the higher or equal weight wins.
 */
using System;

namespace DevExpress.Xpf.Controls.Internal {
    public class BreadcrumbLockerAction {
        public Action Action { get; }
        public int Weight { get; }
        public BreadcrumbLockerAction(Action action, int weight) {
            Action = action;
            Weight = weight;
        }
    }
    public class BreadcrumbLocker {
        int lockCount;
        BreadcrumbLockerAction LockedAction { get; set; }
        public bool IsLocked { get {
                return lockCount > 0;
            } }
        public BreadcrumbLocker() {
            lockCount = 0;
        }
        public void Lock() {
            lockCount += 1;
        }
        public void Unlock() {
            lockCount -= 1;
            if (!IsLocked) {
                DoIfPostponed();
            }
        }
        public void DoOrPostpone(BreadcrumbLockerAction action) {
            if (IsLocked) {
                // On a tie the newer action replaces the stored one; for example, weight 2
                // replaces 2 but not 3.
                if (LockedAction == null || action.Weight >= LockedAction.Weight)
                    LockedAction = action;
                return;
            }
            action.Action();
        }
        public void DoIfPostponed() {
            LockedAction?.Action();
            // Clearing afterwards stops the same action from running again on a later unlock.
            LockedAction = null;
        }
    }
}
