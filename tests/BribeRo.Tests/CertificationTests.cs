/*
 * Runs the certificate flow end to end against the CertificateServer app, which a class fixture
 * starts once in this process on a port the OS picks. It also checks the level-13 completion rule.
 * CreateService saves the server URL into the settings before each CertificateService is made. The
 * main test registers a certificate, verifies it, saves and reloads it through a second service,
 * and renders the PDF before reading it back with PdfPig.
 */
extern alias server;

using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using BribeRo.Models;
using BribeRo.Services;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace BribeRo.Tests
{
    /// <summary>The certificate server's stand-in, started in this process on a free loopback port.</summary>
    public class CertificateServerFixture : IAsyncLifetime
    {
        private WebApplication _app;

        public string Url { get; private set; }

        public async Task InitializeAsync()
        {
            // Port 0 lets the OS choose a free port, so the real address can be read from
            // _app.Urls only after StartAsync has bound it; the last argument limits logging to
            // warnings.
            _app = server::BribeRo.CertificateServer.Create(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
            await _app.StartAsync();
            Url = _app.Urls.First();
        }

        public async Task DisposeAsync()
        {
            // With IClassFixture one server serves all the tests in the class and is stopped here
            // once they have run, freeing its port.
            await _app.DisposeAsync();
        }
    }

    public class CertificationTests : TempProfile, IClassFixture<CertificateServerFixture>
    {
        private readonly string _serverUrl;

        public CertificationTests(CertificateServerFixture server)
        {
            _serverUrl = server.Url;
        }

        /// <summary>
        /// CertificateService takes no URL of its own, so the URL is written into the saved
        /// settings through a DataService before the service is constructed.
        /// </summary>
        private static CertificateService CreateService(string serverBaseUrl)
        {
            var data = new DataService();
            var settings = data.GetSettings();
            settings.ServerBaseUrl = serverBaseUrl;
            data.UpdateSettings(settings);
            return new CertificateService();
        }

        /// <summary>
        /// Copies the user's best WPM, overall accuracy, current level, completed drill count and
        /// XP; DateIssued and AppVersion are fixed strings.
        /// </summary>
        private static CertificateRequest RequestFor(User user)
        {
            return new CertificateRequest
            {
                UserName = user.Name,
                Wpm = user.Stats.BestWpm,
                Accuracy = user.Stats.OverallAccuracy,
                LevelsCompleted = user.CurrentLevel,
                TotalDrillsCompleted = user.CompletedDrillIds.Count,
                XP = user.XP,
                DateIssued = "2026-12-10",
                AppVersion = "1.0.0"
            };
        }

        [Fact]
        public async Task Certificate_IsRegisteredVerifiedKeptAndDownloadedAsPdf()
        {
            var service = CreateService(_serverUrl);
            // The health endpoint has to answer before registration is tried.
            Assert.True(await service.IsServerReachableAsync());

            var data = new DataService();
            var user = new User { Name = "Ada Lovelace", CurrentLevel = 13, XP = 900 };
            user.Stats.BestWpm = 41.5;
            user.Stats.OverallAccuracy = 96.2;
            // Every drill DataService reports is marked done before the user is saved.
            user.CompletedDrillIds.AddRange(data.GetAllDrills().Select(d => d.Id));
            data.AddUser(user);

            var request = RequestFor(user);
            var response = await service.RegisterCertificateAsync(request);
            Assert.True(response.Success, response.Error);
            Assert.False(string.IsNullOrEmpty(response.CertificateId));
            // The server builds the link from the request's scheme and host, so it equals the
            // fixture's Url followed by /verify/ and the new id.
            Assert.Equal($"{_serverUrl}/verify/{response.CertificateId}", response.VerificationUrl);

            var verification = await service.VerifyCertificateAsync(response.CertificateId);
            Assert.True(verification.IsValid);
            Assert.Equal("Ada Lovelace", verification.UserName);
            // Name and WPM come back from the entry the server stored at registration, not from
            // the local user object.
            Assert.Equal(41.5, verification.Wpm);

            var certificate = new CertificateData
            {
                CertificateId = response.CertificateId,
                UserId = user.Id,
                UserName = user.Name,
                Wpm = request.Wpm,
                Accuracy = request.Accuracy,
                LevelsCompleted = request.LevelsCompleted,
                TotalDrillsCompleted = request.TotalDrillsCompleted,
                XP = request.XP,
                DateIssued = request.DateIssued,
                VerificationUrl = response.VerificationUrl,
                IsRegistered = true
            };
            service.SaveCertificateLocal(certificate);
            // A second service reads back what the first saved; HasCertificate is true for the
            // saved user's Id and false for a freshly made User's Id.
            var reloaded = new CertificateService();
            Assert.Equal(response.CertificateId, reloaded.LoadCertificateLocal().CertificateId);
            Assert.True(reloaded.HasCertificate(user.Id));
            Assert.False(reloaded.HasCertificate(new User().Id));

            byte[] pdf = new PdfGenerator().GenerateCertificatePdf(certificate);
            using var document = UglyToad.PdfPig.PdfDocument.Open(pdf);
            Assert.Equal(1, document.NumberOfPages);
            var page = document.GetPage(1);
            Assert.Contains("Ada Lovelace", page.Text);
            // The stats line is matched as one string, spacing included, so changing its layout in
            // the PDF breaks this check.
            Assert.Contains("WPM: 41.5    |    Accuracy: 96.2%    |    Levels: 13/13", page.Text);
            Assert.Contains(response.CertificateId, page.Text);
            Assert.Contains(response.VerificationUrl, page.Text);
            Assert.Equal(2, page.GetImages().Count());
        }

        [Fact]
        public async Task Certificate_FailuresComeBackAsErrors()
        {
            var service = CreateService(_serverUrl);
            // With no UserName the server answers 400 with its own message, and the check expects
            // that exact text to reach Error with Success false.
            var withoutName = await service.RegisterCertificateAsync(new CertificateRequest { Wpm = 40, LevelsCompleted = 13 });
            Assert.False(withoutName.Success);
            Assert.Equal("UserName is required.", withoutName.Error);
            // An id that was never registered gets the not-found body, whose IsValid is false.
            Assert.False((await service.VerifyCertificateAsync("BRB-NEVERISSUED")).IsValid);

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Binding port 0 and stopping the listener at once yields a port that was just free
            // and now has nothing listening, so connections to it are refused.
            int closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var offline = CreateService($"http://127.0.0.1:{closedPort}");
            Assert.False(await offline.IsServerReachableAsync());
            // Registration with no server reachable is expected to come back as a response with
            // Success false and some error text rather than throw.
            var refused = await offline.RegisterCertificateAsync(RequestFor(new User { Name = "Ada" }));
            Assert.False(refused.Success);
            Assert.False(string.IsNullOrEmpty(refused.Error));
        }

        [Fact]
        public void Generate_WaitsForEveryLevelThirteenDrill()
        {
            var data = new DataService();
            var user = new User { Name = "Ada", CurrentLevel = 13 };
            var drillIds = data.GetDrillIdsForLevel(13);

            // All but the last level-13 drill leaves the level incomplete, and adding the last one
            // completes it; if the level holds four drills, Take adds three and Last supplies the
            // fourth.
            user.CompletedDrillIds.AddRange(drillIds.Take(drillIds.Count - 1));
            Assert.False(data.IsLevelComplete(user, 13));
            user.CompletedDrillIds.Add(drillIds.Last());
            Assert.True(data.IsLevelComplete(user, 13));
        }
    }
}
