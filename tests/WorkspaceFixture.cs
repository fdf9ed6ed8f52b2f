/*
 * Starts the workspace stub server as a mono child process on a loopback port picked beforehand,
 * then gives tests its URL, its JSON data, and helpers that point settings and SSO configs at it.
 * The constructor waits for the server's first output line before returning. UseProfile stores a
 * settings profile whose token, SSO, GraphQL and DAV addresses all lead to the server, and
 * DavStatus probes the server's DAV root. Dispose closes the child's stdin and kills it if it has
 * not exited within five seconds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Configuration;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WmTests
{
    /// <summary>
    /// Starts the workspace stand-in on a free loopback port for the tests of one collection, and
    /// stores settings for test profiles that point at it.
    /// </summary>
    public sealed class WorkspaceFixture : IDisposable
    {
        private readonly Process _server;
        /// <summary>
        /// Set once per fixture and used as both the SaaS and on-prem client id of every profile
        /// that UseProfile stores.
        /// </summary>
        private readonly string _clientId = "test-" + Guid.NewGuid().ToString("N");
        public readonly string Url;
        public readonly JObject Data;

        public WorkspaceFixture()
        {
            // The exe path is resolved relative to the folder of the test assembly, four levels
            // up, so moving the test output folder breaks it.
            var exe = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(new Uri(typeof(WorkspaceFixture).Assembly.CodeBase).LocalPath),
                "../../../../stubs/WorkspaceServer/bin/Debug/net48/WorkspaceServer.exe"));
            // Data holds workspace.json read from the server exe's folder, and Uid reads from it.
            Data = JObject.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(exe), "workspace.json")));
            Url = $"http://127.0.0.1:{FreePort()}";
            _server = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {new Uri(Url).Port}")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
            });
            // Reading one line blocks until the server prints something, so tests do not start
            // before the server has started up.
            _server.StandardOutput.ReadLine();
        }

        public static int FreePort()
        {
            // Port 0 lets the OS choose an unused port, which is read back from LocalEndpoint
            // before the listener is stopped so the server can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// For example, Uid(key, 1) gives the "uid" string of the second element in the array under
        /// that key.
        /// </summary>
        public string Uid(string collections, int index) => (string)Data[collections][index]["uid"];

        /// <summary>
        /// Stores settings for a new test profile and makes it the current one.
        /// </summary>
        public Settings UseProfile(string email, SolutionType solutionType = SolutionType.Saas, string password = "", string profile = null)
        {
            // When no profile name is given, a fresh "test-" name with a GUID is used, so each
            // call gets a profile of its own.
            SettingsProvider.Init(profile ?? "test-" + Guid.NewGuid());
            var settings = new Settings
            {
                SolutionType = solutionType,
                UseSso = true,
                Email = email,
                Password = password,
                SsoClientId = _clientId,
                SsoClientIdOnPrem = _clientId,
                OAuthServer = Url + "/token",
                OAuthBrowserPage = Url + "/login",
                SsoAuthServer = Url + "/sso",
                GraphQlAddress = Url + "/graphql",
                CalDavAddress = Url,
                CardDavAddress = Url,
                WebDavAddress = Url + "/",
                AuthTimeout = 5,
                TokenRequestRetryCount = 1
            };
            // The settings are saved without raising the change event and then loaded back, so the
            // caller gets them as SettingsProvider reads them.
            SettingsProvider.SaveWithoutEventEmit(settings);
            return SettingsProvider.Load();
        }

        /// <summary>
        /// SSO sign-in at the stand-in under a client id of its own, so no other test's tokens count.
        /// </summary>
        public AuthManager.AuthServiceConfig SsoConfig() => new AuthManager.AuthServiceConfig
        {
            UrlTokenO2 = Url + "/token", UrlSSO = Url + "/sso", ClientId = "direct-" + Guid.NewGuid(),
            TimeoutSec = 5, RetryAttempts = 1, UseSso = true
        };

        /// <summary>
        /// Status of a depth 0 PROPFIND on the stand-in's DAV with the given Authorization header.
        /// </summary>
        public int DavStatus(string authorization)
        {
            var request = (HttpWebRequest)WebRequest.Create(Url + "/");
            request.Method = "PROPFIND";
            request.Headers["Depth"] = "0";
            request.Headers["Authorization"] = authorization;
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse()) return (int)response.StatusCode;
            }
            catch (WebException e) when (e.Response is HttpWebResponse response)
            {
                return (int)response.StatusCode;
            }
        }

        public void Dispose()
        {
            _server.StandardInput.Close();
            if (!_server.WaitForExit(5000)) _server.Kill();
        }
    }

    /// <summary>
    /// Tests marked with the "workspace" collection share one WorkspaceFixture, so a single server
    /// process serves them all.
    /// </summary>
    [CollectionDefinition("workspace")]
    public class WorkspaceCollection : ICollectionFixture<WorkspaceFixture>
    {
    }
}
