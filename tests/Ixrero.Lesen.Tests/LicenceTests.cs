/*
 * Checks that licence activation refuses input that is no licence. Offline, a key must decrypt
 * with the activation passphrase. Online, RestClient is pointed at a LicenceServer.exe started
 * in-process on a free loopback port, and it must get null back. The ProgramData collection
 * fixture has already let the settings load before they are written here.
 */
using System;
using System.IO;
using System.Reflection;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Ixrero.Lesen.Utils;
using Xunit;

namespace Ixrero.Lesen.Tests
{
    /// <summary>
    /// The licence's offline and online activation, which must refuse what is no licence.
    /// </summary>
    [Collection("Program")]
    public class LicenceTests
    {
        /// <summary>
        /// The fixture lets the settings load under Mono.
        /// </summary>
        public LicenceTests(ProgramData program)
        {
        }

        [Fact]
        public void OfflineActivationRefusesWhatIsNoKey()
        {
            // LicencePage turns these exceptions into "Freischalt-Code ungültig!".
            Assert.Throws<FormatException>(() => IdentificationHelper.Decrypt("kein Freischalt-Code", "<activation-key-passphrase>"));
            // A well-formed key made with a different passphrase, so the next check can only fail
            // on the passphrase.
            var otherKey = IdentificationHelper.Encrypt("Elternversion;01/01/2030 00:00:00;4711", "ein anderer Schlüssel");
            Assert.ThrowsAny<CryptographicException>(() => IdentificationHelper.Decrypt(otherKey, "<activation-key-passphrase>"));
            // The same text round-trips with its own passphrase, which shows that the refusal
            // above comes from the wrong passphrase.
            Assert.Equal("Elternversion;01/01/2030 00:00:00;4711", IdentificationHelper.Decrypt(otherKey, "ein anderer Schlüssel"));
        }

        [Fact]
        public async Task OnlineActivationGetsNoLicenceFromTheLicenceServer()
        {
            var port = FreePort();
            var licenceServer = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LicenceServer.exe"));
            // The server's entry point gets the port as its only argument and runs on a background
            // thread, so it does not keep the test process alive.
            var server = new Thread(() => licenceServer.EntryPoint.Invoke(null, new object[] { new[] { port.ToString() } })) { IsBackground = true };
            server.Start();
            var address = "http://127.0.0.1:" + port + "/";
            // Both URLs point at the local server before any RestClient is made.
            Properties.Settings.Default["FirebaseUrl"] = address;
            Properties.Settings.Default["TokenServerUrl"] = address;
            // Polls at most 50 times with 100 ms between tries, about five seconds; if the server
            // never listens, the loop ends anyway and the calls below go ahead.
            for (var tries = 0; tries < 50 && !IsListening(port); tries++)
            {
                Thread.Sleep(100);
            }

            Assert.Null(await new RestClient().GetLicence("user"));
            Assert.Null(await new RestClient().PostHardwareId("user", "hardware"));
        }

        private static int FreePort()
        {
            // Port 0 lets the system pick a free port, and stopping the listener leaves that port
            // open for the server.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static bool IsListening(int port)
        {
            try
            {
                // A refused connection throws SocketException, which counts as nothing listening
                // yet.
                new TcpClient("127.0.0.1", port).Close();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
