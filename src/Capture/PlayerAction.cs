/*
 * Static wrappers around a site's player app. The query methods return false for a null session or
 * one without a player app. Launch, close and kill act only when the running state calls for it,
 * and otherwise return true. With makeAsync they start the call on a pool task and return true
 * without waiting for its result.
 */
using System.Threading.Tasks;

namespace Capture
{
    public static class PlayerAction
    {
        public static bool IsPlayerAppInstalled(CaptureSessionInfo sessionInfo)
        {
            return sessionInfo != null && sessionInfo.HasPlayerApp && sessionInfo.PlayerApp.IsInstalled;
        }

        public static bool IsPlayerAppLaunched(CaptureSessionInfo sessionInfo)
        {
            if (sessionInfo !=null)
            {
                var isInstalled = IsPlayerAppInstalled(sessionInfo);
                // HasPlayerApp is checked again here because both values are computed before being
                // combined.
                var isRunning = sessionInfo.HasPlayerApp && sessionInfo.PlayerApp.IsRunning();
                return isInstalled && isRunning;
            }

            return false;
        }

        public static bool LaunchPlayerApp(SiteHintPlayerApp player, bool makeAsync)
        {
            if (!player.IsRunning())
            {
                if (makeAsync)
                {
                    // The result and any exception of Launch on this task go unobserved, and the
                    // caller gets true.
                    Task.Run(() => { return player.Launch(); });
                }
                else
                {
                    return player.Launch();
                }
            }

            return true;
        }

        public static bool ClosePlayerApp(SiteHintPlayerApp player, bool makeAsync)
        {
            if (player.IsRunning())
            {
                if (makeAsync)
                {
                    Task.Run(() => { return player.Close(); });
                }
                else
                {
                    return player.Close();
                }
            }

            return true;
        }

        public static bool KillPlayerApp(SiteHintPlayerApp player, bool makeAsync)
        {
            if (player.IsRunning())
            {
                if (makeAsync)
                {
                    Task.Run(() => { return player.Kill(); });
                }
                else
                {
                    return player.Kill();
                }
            }

            return true;
        }

        public static bool RestartPlayerApp(SiteHintPlayerApp player)
        {
            // Both steps run synchronously. When Close returns false, Launch is skipped and false
            // is returned.
            return ClosePlayerApp(player, false) && LaunchPlayerApp(player, false);
        }

        public static bool BringToTopPlayerApp(SiteHintPlayerApp player, bool launchIfClosed)
        {
            if (launchIfClosed)
            {
                if (!player.IsRunning())
                {
                    // The launch result is ignored, and only the BringToTop result is returned.
                    player.Launch();
                }
            }

            return player.BringToTop();
        }
    }
}
