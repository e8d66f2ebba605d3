/*
 * Tests ServerConnector end to end against a local HTTP provider API that ProviderApiFixture
 * starts once per test class. The fixture picks a free loopback port, runs ProviderApi.dll with
 * dotnet, waits for its first output line and exposes its URL. The tests point ServerConnector at
 * that URL through TORDAZO_API_URL before creating one. Each test registers a fresh random user,
 * so accounts never collide although all tests share one server.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Web;
using Xunit;

namespace TordaZo.Tests
{
    /// <summary>
    /// Starts the provider API stand-in on a free loopback port for the tests of one class.
    /// </summary>
    public class ProviderApiFixture : IDisposable
    {
        public readonly String url;
        private Process process;

        public ProviderApiFixture()
        {
            int port = freePort();
            // The quoted dll path, then the address and port, which the server reads as args[0]
            // and args[1].
            ProcessStartInfo startInfo = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "ProviderApi.dll") + "\" 127.0.0.1 " + port);
            startInfo.RedirectStandardOutput = true;
            process = Process.Start(startInfo);
            // Blocks until the server prints its listening line, which it does only after
            // listener.Start, so requests made afterwards can connect.
            process.StandardOutput.ReadLine();
            // The server answers by the last path segment only, so for example login goes to
            // /api/login.
            url = "http://127.0.0.1:" + port + "/api/";
        }

        public static int freePort()
        {
            // Port 0 lets the system choose a free port, which is read back and released before
            // the server binds it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            // Killed, because the server loops forever and never exits on its own.
            process.Kill();
            process.Dispose();
        }
    }

    public class ServerConnectorTests : IClassFixture<ProviderApiFixture>
    {
        private ServerConnector connector;

        public ServerConnectorTests(ProviderApiFixture api)
        {
            // ServerConnector reads the variable in its field initializer, so it must be set
            // before the constructor runs. Each test's constructor sets it again, which undoes the
            // change made in ServerConnectionThatIsNotListening-style tests.
            Environment.SetEnvironmentVariable("TORDAZO_API_URL", api.url);
            connector = new ServerConnector();
        }

        // Form bodies as MainWindow builds them.
        private static String form(params String[] namesAndValues)
        {
            // Pairs up names and values, encoding only the values. For example ("username", "a b")
            // gives "username=a+b". With an odd count, the last name is dropped.
            return String.Join("&", Enumerable.Range(0, namesAndValues.Length / 2)
                .Select(i => namesAndValues[2 * i] + "=" + HttpUtility.UrlEncode(namesAndValues[2 * i + 1])));
        }

        private String registerNewUser(String password)
        {
            // Guid format "N" gives 32 hex digits, so every call registers an unused name and
            // never hits recordFound.
            String username = Guid.NewGuid().ToString("N") + "@mail.example";
            RegisterResponse response = connector.register(form("username", username, "password", password, "confirm_password", password,
                "device", "desktopwindows", "hashID", "0", "identifier", "0"));
            Assert.Equal("success", response.status);
            return username;
        }

        [Fact]
        public void RegisteredUserSignsInToAFreeAccount()
        {
            // The space and the & check that encoding keeps the password intact: it is sent as
            // pass+word%261 and read back as the same text.
            String username = registerNewUser("pass word&1");

            LoginResponse response = connector.login(form("username", username, "password", "pass word&1"));

            Assert.Equal("success", response.status);
            Assert.Equal(username, response.account.username);
            // The expected locations and premium flags come from provider-data.json and from how
            // getTotalServers combines its server lists.
            Assert.Equal(new[] { "random False", "de False", "us True", "nl True" },
                response.getTotalServers().Select(s => s.location + " " + s.isPremium()));
            Assert.False(response.isPremium());
            Assert.False(response.isExpired());
            Assert.False(response.isMaxDeviceReached());
            // The plan ends 30 days after registration, and login follows only moments later.
            // About 29 days and 23 hours remain, which the test expects to read as 29 whole days.
            Assert.Equal("29 days remaining", response.planInUse.evaluateRemaining());
            Assert.True(response.plans.Monthly.Length >= 2);
        }

        [Fact]
        public void WrongPasswordFails()
        {
            String username = registerNewUser("secret1");

            Assert.Equal("failed", connector.login(form("username", username, "password", "secret2")).status);
        }

        [Fact]
        public void RegisteringATakenNameFailsWithRecordFound()
        {
            String username = registerNewUser("secret1");

            RegisterResponse response = connector.register(form("username", username, "password", "secret1", "confirm_password", "secret1"));

            Assert.Equal("failed", response.status);
            Assert.True(response.recordFound);
        }

        [Fact]
        public void ForgottenPasswordSucceedsOnlyForARegisteredEmail()
        {
            String username = registerNewUser("secret1");

            Assert.Equal("success", connector.submitForgotPassword(form("email", username, "verifier", "0")).status);
            Assert.Equal("failed", connector.submitForgotPassword(form("email", "nobody@mail.example", "verifier", "0")).status);
        }

        [Fact]
        public void ServerThatIsNotListeningGivesNull()
        {
            // The port has just been released and nothing listens on it, so the connection fails
            // and post returns null. The next test's constructor sets the variable again, so this
            // change doesn't carry over.
            Environment.SetEnvironmentVariable("TORDAZO_API_URL", "http://127.0.0.1:" + ProviderApiFixture.freePort() + "/api/");

            Assert.Null(new ServerConnector().login(form("username", "a@mail.example", "password", "secret1")));
        }
    }
}
