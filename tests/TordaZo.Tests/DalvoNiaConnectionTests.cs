/*
 * Runs DalvoNiaConnection against the first rasdial found on PATH and collects every reported
 * status in a blocking queue, which accepts them from whichever thread reports. Each test then
 * takes statuses in order, with a time limit, and checks them and globalConnection.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using Xunit;

namespace TordaZo.Tests
{
    public class DalvoNiaConnectionTests
    {
        private BlockingCollection<ConnectionStatus> statuses = new BlockingCollection<ConnectionStatus>();
        private DalvoNiaConnection connection;

        static DalvoNiaConnectionTests()
        {
            // stubs/rasdial stands in for Windows' rasdial.
            String stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs"));
            // The static constructor runs once, before the first test instance. It puts the stubs
            // folder first on PATH so that starting "rasdial" resolves there. The relative path
            // climbs five folders up from the test output directory.
            Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        public DalvoNiaConnectionTests()
        {
            // xUnit makes a new instance for each test, so every test gets its own queue and
            // connection.
            connection = new DalvoNiaConnection(statuses.Add);
        }

        private ConnectionStatus nextStatus()
        {
            ConnectionStatus status;
            // Waits up to 20 seconds, so a missing status fails the assertion instead of hanging
            // the run.
            Assert.True(statuses.TryTake(out status, TimeSpan.FromSeconds(20)));
            return status;
        }

        [Fact]
        public void ConnectsAndDisconnects()
        {
            Server server = new Server();
            server.host = "de.vpn.provider.example";

            connection.connectToL2TP(server, "a@mail.example", "secret1");

            Assert.Equal(ConnectionStatus.CONNECTING, nextStatus());
            Assert.Equal(ConnectionStatus.CONNECTED, nextStatus());
            // report sets globalConnection before calling back, so it already reads CONNECTED once
            // that status has been taken.
            Assert.Equal(ConnectionStatus.CONNECTED, connection.globalConnection);

            connection.disconnect();

            Assert.Equal(ConnectionStatus.DISCONNECTED, nextStatus());
            Assert.Equal(ConnectionStatus.DISCONNECTED, connection.globalConnection);
        }

        [Fact]
        public void ServerWithoutHostEndsDisconnected()
        {
            // A Server with no host leaves PhoneNumber empty in the phonebook, and the test
            // expects rasdial to fail on it.
            connection.connectToL2TP(new Server(), "a@mail.example", "secret1");

            Assert.Equal(ConnectionStatus.CONNECTING, nextStatus());
            Assert.Equal(ConnectionStatus.DISCONNECTED, nextStatus());
            Assert.Equal(ConnectionStatus.DISCONNECTED, connection.globalConnection);
        }
    }
}
