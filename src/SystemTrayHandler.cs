/*
 * Puts the program in the notification area with a Connect, Disconnect and Exit menu, and each
 * click calls one handler with the matching TrayEvent. sendToTray hides the window, and
 * double-clicking the icon shows and activates it again. handleConnectionStatus writes a status
 * into the tooltip and enables only the menu item that fits it. The icon is disposed when the
 * window closes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Forms;

namespace TordaZo
{
    enum TrayEvent
    {
        Connect,
        Disconnect,
        Exit
    }

    /// <summary>
    /// The tray icon: its menu hands Connect, Disconnect and Exit on, and a double click shows the window again.
    /// </summary>
    class SystemTrayHandler
    {
        private Window window;
        private NotifyIcon notifyIcon;
        private ToolStripMenuItem connectItem;
        private ToolStripMenuItem disconnectItem;

        public SystemTrayHandler(Window window, Action<TrayEvent> handleTrayEvent, String path)
        {
            this.window = window;
            notifyIcon = new NotifyIcon();
            // For an executable, FriendlyName is its file name, so path must be the folder holding
            // the running program for the icon to be found.
            notifyIcon.Icon = Icon.ExtractAssociatedIcon(Path.Combine(path, AppDomain.CurrentDomain.FriendlyName));
            notifyIcon.Text = "VPN in Touch";
            notifyIcon.ContextMenuStrip = new ContextMenuStrip();
            // Connect and Disconnect are kept so that their Enabled state can change later; Exit
            // never changes, so it is not kept. Items appear in the order they are added.
            connectItem = addItem("Connect", TrayEvent.Connect, handleTrayEvent);
            disconnectItem = addItem("Disconnect", TrayEvent.Disconnect, handleTrayEvent);
            addItem("Exit", TrayEvent.Exit, handleTrayEvent);
            notifyIcon.DoubleClick += (sender, e) =>
            {
                window.Show();
                window.Activate();
            };
            // Disposing the icon when the window closes removes it from the notification area
            // along with the window.
            window.Closed += (sender, e) => notifyIcon.Dispose();
            notifyIcon.Visible = true;
        }

        private ToolStripMenuItem addItem(String text, TrayEvent trayEvent, Action<TrayEvent> handleTrayEvent)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(text);
            // Each lambda captures its own trayEvent, so every item reports its own event.
            item.Click += (sender, e) => handleTrayEvent(trayEvent);
            notifyIcon.ContextMenuStrip.Items.Add(item);
            return item;
        }

        public void sendToTray()
        {
            window.Hide();
        }

        public void handleConnectionStatus(ConnectionStatus status)
        {
            // The enum's ToString gives its name, for example "VPN in Touch: CONNECTING".
            notifyIcon.Text = "VPN in Touch: " + status;
            // CONNECTING counts as not disconnected, so while dialing Connect is greyed out and
            // Disconnect is available.
            connectItem.Enabled = status == ConnectionStatus.DISCONNECTED;
            disconnectItem.Enabled = status != ConnectionStatus.DISCONNECTED;
        }
    }
}
