// Stand-in for the platform layer: RelationsManager, the platform's relations between users.
// The communication permission is answered from two sets of user ids that a run can change:
// Blocked ids are denied, Filtered ids are allowed through the word filter, all others are
// allowed. The answer is handed to the callback at once.
using System;
using System.Collections.Generic;

namespace Splatform
{
    public static class RelationsManager
    {
        /// <summary>Ids, as PlatformUserID.ToString() gives them, whose writing is denied.</summary>
        public static readonly HashSet<string> Blocked = new HashSet<string>();

        /// <summary>Ids whose writing may be shown only after the word filter.</summary>
        public static readonly HashSet<string> Filtered = new HashSet<string>();

        public static void CheckPermissionAsync(PlatformUserID user, Permission permission, bool forceRefresh,
            Action<RelationsManagerPermissionResult> callback)
        {
            string id = user.ToString();
            RelationsManagerPermissionResult result = Blocked.Contains(id)
                ? RelationsManagerPermissionResult.Deny
                : Filtered.Contains(id) ? RelationsManagerPermissionResult.Filter : RelationsManagerPermissionResult.Allow;
            callback?.Invoke(result);
        }
    }
}
