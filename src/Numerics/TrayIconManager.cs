/*
 * Keeps one notification-area icon for the application in a static field: Initialize creates and
 * shows it, Restore brings the main window back, and Remove hides and disposes it. The Exit entry
 * runs the Exit command with the main window as its target, so leaving from the tray goes through
 * the same save prompts as the menu.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using Fenvitro.Briverel.Commands;

namespace Numerics
{
    /// <summary>
    /// The notification-area icon: Open and Exit in its menu, a double-click restores the main
    /// window. The main window goes here instead of closing when CloseToSystemTray is set.
    /// </summary>
    internal static class TrayIconManager
    {
        private static NotifyIcon notifyIcon;

        public static void Initialize()
        {
            notifyIcon = new NotifyIcon();
            notifyIcon.Icon = System.Drawing.SystemIcons.Application;
            notifyIcon.Text = System.Windows.Forms.Application.ProductName;
            notifyIcon.ContextMenuStrip = new ContextMenuStrip();
            notifyIcon.ContextMenuStrip.Items.Add("Open", null, delegate { Restore(); });
            notifyIcon.ContextMenuStrip.Items.Add("Exit", null, delegate
            {
                Window window = System.Windows.Application.Current.MainWindow;
                CustomCommands.Exit.Execute(null, window);
            });
            notifyIcon.DoubleClick += delegate { Restore(); };
            notifyIcon.Visible = true;
        }

        public static void Restore()
        {
            Window window = System.Windows.Application.Current.MainWindow;
            window.Show();
            // Show alone leaves a minimised window minimised, so its state is reset before
            // Activate brings it to the front.
            if (window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
            }
            window.Activate();
        }

        public static void Remove()
        {
            // The field is cleared after disposal, so a second call, or one before Initialize,
            // does nothing.
            if (notifyIcon != null)
            {
                notifyIcon.Visible = false;
                notifyIcon.Dispose();
                notifyIcon = null;
            }
        }
    }
}
