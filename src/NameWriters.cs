/*
 * Decides how text written by another player is shown, from the platform's communication
 * permission for that writer. Show answers from a cache of results for each writer id. The first
 * time a writer is seen, the writer is marked pending and an asynchronous check is started, so the
 * text stays empty until Set records the reply. Update asks again about every known writer at most
 * once per CheckEvery seconds while a local player exists. Each changed answer increases Changes.
 * Filtered text is cached for each input.
 */
using System.Collections.Generic;
using System.Linq;
using Splatform;
using UnityEngine;

namespace LorsaVel.TIMS
{
    // <summary>
    //      Whether writing is shown, filtered or hidden, by what the
    //      platform allows of the user who wrote it
    // </summary>
    /// <remarks>
    //      The writer is held as a platform user id, and the answer for each
    //      writer is asked again every few seconds.
    // </remarks>
    internal static class NameWriters
    {
        // <summary>
        //      How often, in seconds, the answers are asked again
        // </summary>
        private const float CheckEvery = 5f;

        /// <summary>
        /// This caps the number of filtered texts remembered. When the cap is reached, the whole
        /// cache is cleared.
        /// </summary>
        private const int MostFiltered = 500;

        private static readonly Dictionary<string, RelationsManagerPermissionResult> Known =
            new Dictionary<string, RelationsManagerPermissionResult>();

        private static readonly Dictionary<string, string> Filtered = new Dictionary<string, string>();

        /// <summary>
        /// _next is the Time.time at which the next round of checks may run. It starts at 0, so the
        /// first Update that finds a writer runs at once.
        /// </summary>
        private static float _next;

        // <summary>
        //      How many times an answer about a writer has changed, so
        //      whoever shows writing knows to show it again
        // </summary>
        public static int Changes { get; private set; }

        // <summary>
        //      The user id the platform says this client signed in as
        /// <remarks> Empty where no user is signed in</remarks>
        /// </summary>
        public static string Own
        {
            get
            {
                ILocalUser user = PlatformManager.DistributionPlatform.LocalUser;
                return user is null || !user.IsSignedIn ? string.Empty : user.PlatformUserID.ToString();
            }
        }

        // <summary>
        //      Writing as it may be shown, by what is known about who wrote it
        // </summary>
        /// <remarks>
        //      Empty while the answer about the writer is pending or when
        //      it is denied; filtered when only that is allowed.
        // </remarks>
        public static string Show(string text, string writer)
        {
            if (text.Length == 0 || writer.Length == 0)
            {
                return text;
            }
            if (!Known.TryGetValue(writer, out RelationsManagerPermissionResult result))
            {
                // Pending is stored before Check, so a reply that arrives during Check replaces
                // it. The value is read again afterwards so that such a reply is used at once.
                Known[writer] = RelationsManagerPermissionResult.Pending;
                Check(writer);
                result = Known[writer];
            }
            switch (result)
            {
                case RelationsManagerPermissionResult.Allow: return text;
                case RelationsManagerPermissionResult.Filter: return Filter(text);
                // Pending, a denial and any other result all hide the text.
                default: return string.Empty;
            }
        }

        // <summary>
        //      Asks again about every known writer, a few seconds at a time
        // </summary>
        /// <remarks>
        //      Left out while no writer is known or no player is on.
        // </remarks>
        public static void Update()
        {
            if (Time.time < _next || Known.Count == 0 || Player.m_localPlayer == null)
            {
                return;
            }
            _next = Time.time + CheckEvery;
            // The keys are copied first because a reply that arrives during the loop writes to
            // Known, which would break an enumeration over it.
            Known.Keys.ToList().ForEach(Check);
        }

        private static void Check(string writer)
        {
            PlatformUserID user = new PlatformUserID(writer);
            // An id that is not a valid platform user is always allowed.
            if (!user.IsValid)
            {
                Set(writer, RelationsManagerPermissionResult.Allow);
                return;
            }
            RelationsManager.CheckPermissionAsync(
                user,
                Permission.Communication,
                false,
                result => Set(writer, result));
        }

        private static void Set(string writer, RelationsManagerPermissionResult result)
        {
            // Only a real change counts. The first reply after Pending counts, while a repeated
            // identical reply does not.
            if (!Known.TryGetValue(writer, out RelationsManagerPermissionResult now) || now != result)
            {
                Known[writer] = result;
                Changes++;
            }
        }

        // <summary>
        //      Writing run through the game's word filter
        // </summary>
        /// <remarks>
        //      Results are remembered, and forgotten all at once when there
        //      are too many.
        // </remarks>
        private static string Filter(string text)
        {
            if (!Filtered.TryGetValue(text, out string cleaned))
            {
                if (Filtered.Count >= MostFiltered)
                {
                    Filtered.Clear();
                }
                // The game's filter writes its result to cleaned, which is stored under the
                // original text.
                CensorShittyWords.Filter(text, out cleaned);
                Filtered[text] = cleaned;
            }
            return cleaned;
        }
    }
}
