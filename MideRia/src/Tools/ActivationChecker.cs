using PPAIJRReg;

using System;
using System.Threading.Tasks;

namespace MideRia.Tools
{

    /// <summary>
    /// Result from <see cref="ActivationChecker.CheckActivation"/>.
    /// Activated — the registration is valid; proceed silently.
    /// NeedsReregister — the registration is no longer valid; caller should
    /// prompt the user for a fresh token.
    /// </summary>
    public enum ActivationCheckResult
    {
        /// <summary>
        /// Activated is also returned when the online call throws and the local registration state
        /// is valid.
        /// </summary>
        Activated,
        NeedsReregister
    }

    /// <summary>
    /// Application-start activation check:
    /// <list type="number">
    ///   <item>Read the last check date from the registry.</item>
    ///   <item>If now - last <= 14 days → answer from the local registration state.</item>
    ///   <item>Else → call <c>Reg.CheckActivedOnline()</c>. On <c>true</c> the
    ///         last check date is updated and Activated is returned; on
    ///         <c>false</c> NeedsReregister is returned. If the call throws,
    ///         the local registration state decides.</item>
    /// </list>
    /// </summary>
    public static class ActivationChecker
    {
        /// <summary>
        /// 14-day recheck window.
        /// </summary>
        static readonly TimeSpan RecheckInterval = TimeSpan.FromDays(14);

        /// <summary>
        /// Run the activation check. See class doc.
        /// </summary>
        public static async Task<ActivationCheckResult> CheckActivation()
        {
            // Null when no date was stored, which forces the online check. Both saves here pass
            // UTC, matching the UtcNow comparison. The bound is inclusive: exactly 14 days still
            // answers locally. A stored date in the future gives a negative difference and also
            // stays in the window.
            DateTime? last = Utility.LoadLastActivationCheckFromRegistry();
            DateTime now = DateTime.UtcNow;

            // If the last successful check is within the window, trust the
            // local registration state directly.
            if (last.HasValue && (now - last.Value) <= RecheckInterval)
            {
                return Reg.CheckActived()
                    ? ActivationCheckResult.Activated
                    : ActivationCheckResult.NeedsReregister;
            }

            // Outside the window — go to the server. Any exception falls back
            // to the local registration state so the app still launches.
            try
            {
                // Only a true result moves the date. After false or an exception, the next start
                // asks the server again.
                if (await Reg.CheckActivedOnline())
                {
                    Utility.SaveLastActivationCheckToRegistry(now);
                    Logger.WriteLog("ActivationChecker", LOG_LEVEL.LL_SUB_FUNC,
                        "CheckActivedOnline returned true; last-check date updated.");
                    return ActivationCheckResult.Activated;
                }

                // The server said "not activated". Caller should prompt the user.
                Logger.WriteLog("ActivationChecker", LOG_LEVEL.LL_SERIOUS_ERROR,
                    "CheckActivedOnline returned false; treating as NeedsReregister.");
                return ActivationCheckResult.NeedsReregister;
            }
            catch (Exception ex)
            {
                Logger.WriteLog("ActivationChecker", LOG_LEVEL.LL_SERIOUS_ERROR,
                    "CheckActivedOnline threw; falling back to local CheckActived(): " + ex);
                // Local fallback so the app still works offline.
                return Reg.CheckActived()
                    ? ActivationCheckResult.Activated
                    : ActivationCheckResult.NeedsReregister;
            }
        }

        /// <summary>
        /// Convenience for callers that already know registration just
        /// succeeded — they can stamp the last-check date without going
        /// through <see cref="CheckActivation"/>.
        /// </summary>
        public static void RecordSuccessfulRegistration()
        {
            // Restarts the 14-day window from now.
            Utility.SaveLastActivationCheckToRegistry(DateTime.UtcNow);
            Logger.WriteLog("ActivationChecker", LOG_LEVEL.LL_SUB_FUNC,
                "RecordSuccessfulRegistration: last-check date updated.");
        }
    }
}
