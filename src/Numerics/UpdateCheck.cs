using System;
using System.Deployment.Application;
using System.Windows;

using Fenvitro.Briverel.Properties;

namespace Numerics
{
    /// <summary>
    /// Asks the program's ClickOnce deployment for a newer version and offers it in UpdateDialog:
    /// periodically at start when the preference is on, and on the Update command.
    /// </summary>
    internal static class UpdateCheck
    {
        /// <summary>
        /// Called once at start. A copy not installed through its deployment has nothing to ask
        /// and stays quiet; so does a failed check, which is tried again at the next start.
        /// </summary>
        public static void CheckPeriodically()
        {
            if (Settings.Default.PeriodicCheckForUpdate_Activated
                && IsDue(Settings.Default.PeriodicCheckForUpdate_LastCheck, Settings.Default.PeriodicCheckForUpdate_PeriodInDays, DateTime.Now)
                && ApplicationDeployment.IsNetworkDeployed)
                Check(false);
        }

        /// <summary>
        /// The Update command: checks now and tells the user every outcome.
        /// </summary>
        public static void CheckNow()
        {
            if (!ApplicationDeployment.IsNetworkDeployed)
            {
                MessageBox.Show("There is no update source: this copy was not installed through its deployment.", "BRIVEREL", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            Check(true);
        }

        /// <summary>
        /// The period rule: a check is due once periodInDays whole days have passed since the last
        /// check.
        /// </summary>
        internal static bool IsDue(DateTime lastCheck, int periodInDays, DateTime now)
        {
            return (now - lastCheck).TotalDays >= periodInDays;
        }

        /// <summary>
        /// Go installs the update and restarts the program, Never turns the periodic check off,
        /// Later (or closing the dialog) does nothing. The date of a check that got an answer is
        /// kept; App saves the settings at exit, a restart included.
        /// </summary>
        private static void Check(bool userAsked)
        {
            ApplicationDeployment deployment = ApplicationDeployment.CurrentDeployment;
            UpdateCheckInfo info;
            try
            {
                info = deployment.CheckForDetailedUpdate();
            }
            catch (DeploymentException ex)
            {
                if (userAsked)
                    MessageBox.Show("Error while checking for updates:\n" + ex.Message, "BRIVEREL", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            Settings.Default.PeriodicCheckForUpdate_LastCheck = DateTime.Now;

            if (!info.UpdateAvailable)
            {
                if (userAsked)
                    MessageBox.Show("This version is the latest.", "BRIVEREL", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            UpdateDialog d = new UpdateDialog();
            d.currentVersion = deployment.CurrentVersion.ToString();
            d.latestVersion = info.AvailableVersion.ToString();
            d.ShowDialog();

            if (d.result == UpdateDialog.UpdateChoice.Never)
                Settings.Default.PeriodicCheckForUpdate_Activated = false;

            if (d.result == UpdateDialog.UpdateChoice.Go)
            {
                deployment.Update();
                App.RestartRequested = true;
                Application.Current.Shutdown();
            }
        }
    }
}
