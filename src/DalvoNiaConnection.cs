/*
 * Dials and hangs up one VPN entry by running rasdial in the background, and hands each status
 * change to a single callback. connectToL2TP reports CONNECTING at once, writes a one-entry
 * phonebook file beside the program, then starts rasdial with it on a new thread. disconnect runs
 * rasdial with /disconnect the same way. The exit code of each rasdial run picks the next status,
 * and interruptConnection kills the running rasdial and reports DISCONNECTED itself. Every report
 * sets globalConnection first, so that field already holds the new status when the callback runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace TordaZo
{
    enum ConnectionStatus
    {
        CONNECTED,
        CONNECTING,
        DISCONNECTED
    }

    /// <summary>
    /// Dials the L2TP VPN with Windows' rasdial and reports each status to the callback, through the
    /// SynchronizationContext that was current when it was made, or directly where there was none.
    /// </summary>
    class DalvoNiaConnection
    {
        /// <summary>
        /// This name is both the section header written into the phonebook and the entry rasdial
        /// dials or hangs up, so the two uses must stay equal.
        /// </summary>
        private const String entryName = "VPN in Touch";
        public ConnectionStatus globalConnection = ConnectionStatus.DISCONNECTED;
        private Action<ConnectionStatus> statusChanged;
        private SynchronizationContext context;
        /// <summary>
        /// Lives in the program's base directory and is rewritten on every connect.
        /// </summary>
        private String phonebook = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TordaZo.pbk");
        /// <summary>
        /// The last rasdial process started. It is null until the first run and is set from the
        /// worker thread so that interruptConnection can kill it.
        /// </summary>
        private Process dialer;

        public DalvoNiaConnection(Action<ConnectionStatus> statusChanged)
        {
            this.statusChanged = statusChanged;
            // Captured once, here. If the object is made on a UI thread, every status is posted
            // back to that thread. If there is no context, the callback runs on whichever thread
            // reports.
            this.context = SynchronizationContext.Current;
        }

        public void connectToL2TP(Server server, String username, String password)
        {
            // Reported synchronously, before the file is written, so the caller always sees
            // CONNECTING ahead of the result rasdial gives.
            report(ConnectionStatus.CONNECTING);
            // Only the host varies between connects. A null host concatenates as an empty
            // PhoneNumber, which the tests expect to make rasdial exit non-zero.
            File.WriteAllText(phonebook, "[" + entryName + "]\r\n"
                + "Type=2\r\nMEDIA=rastapi\r\nPort=VPN2-0\r\nDevice=WAN Miniport (L2TP)\r\nDEVICE=vpn\r\nVpnStrategy=3\r\n"
                + "PhoneNumber=" + server.host + "\r\n");
            // Each argument is wrapped in double quotes so that the entry name and any spaces in
            // the username or password stay single arguments.
            rasdial("\"" + entryName + "\" \"" + username + "\" \"" + password + "\" /phonebook:\"" + phonebook + "\"", ConnectionStatus.CONNECTED);
        }

        public void disconnect()
        {
            // Success and failure both end in DISCONNECTED here, because the success status passed
            // in is DISCONNECTED.
            rasdial("\"" + entryName + "\" /disconnect", ConnectionStatus.DISCONNECTED);
        }

        public void interruptConnection()
        {
            // The dialer may also be the process of an earlier disconnect. When a killed process
            // exits, its worker thread still calls report, so a second status follows, chosen by
            // the killed process's exit code.
            if (dialer != null && !dialer.HasExited)
            {
                dialer.Kill();
            }
            report(ConnectionStatus.DISCONNECTED);
        }

        /// <summary>
        /// Runs rasdial on a worker thread: exit 0 reports the given status, anything else DISCONNECTED.
        /// </summary>
        private void rasdial(String arguments, ConnectionStatus success)
        {
            // A new thread is started per call and never joined, so the caller returns at once and
            // overlapping calls run side by side.
            new Thread(() =>
            {
                ProcessStartInfo startInfo = new ProcessStartInfo("rasdial", arguments);
                // No shell and no window, so rasdial runs hidden and is looked up through PATH,
                // which the tests rely on.
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;
                Process process = Process.Start(startInfo);
                dialer = process;
                process.WaitForExit();
                // An exit code of 0 gives the status passed in: CONNECTED for connectToL2TP,
                // DISCONNECTED for disconnect. Any other code gives DISCONNECTED.
                report(process.ExitCode == 0 ? success : ConnectionStatus.DISCONNECTED);
            }).Start();
        }

        private void report(ConnectionStatus status)
        {
            globalConnection = status;
            // With no captured context, the callback runs right here: on the caller's thread for
            // CONNECTING and on the worker thread for rasdial results.
            if (context == null)
            {
                statusChanged(status);
                return;
            }
            // Post queues the call without waiting. The status travels as the boxed state and is
            // cast back inside.
            context.Post(state => statusChanged((ConnectionStatus)state), status);
        }
    }
}
