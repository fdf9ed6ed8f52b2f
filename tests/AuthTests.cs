/*
 * Tests sign-in against the shared workspace fixture, which serves both SSO and DAV. Token tests
 * either go through AuthServiceVM after UseProfile selects the stored profile, or build
 * AuthService from the fixture's SSO config over a registry-backed AuthTokenService. The second
 * way lets a test read and overwrite the stored token holders between calls. The callback tests
 * start a local listener on a free port and send it plain HTTP requests.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using AuthManager;
using AuthManager.AuthLogin;
using AuthManager.Credentials.TokenService;
using AuthManager.Credentials.TokenStore;
using AuthManager.Exceptions;
using Xunit;

namespace WmTests
{
    /// <summary>
    /// Tests in the "workspace" collection never run in parallel, because they all change the same
    /// fixture profile and registry.
    /// </summary>
    [Collection("workspace")]
    public class AuthTests
    {
        private const string Anna = "anna@example.test";
        private readonly WorkspaceFixture _server;

        public AuthTests(WorkspaceFixture server)
        {
            _server = server;
        }

        [Fact]
        public async Task SsoTokenIsAcceptedAndSharedByAllInstances()
        {
            _server.UseProfile(Anna);
            var token = await new AuthServiceVM().GetAccessToken();
            // 207 is the WebDAV Multi-Status answer, so the server accepted the bearer token.
            Assert.Equal(207, _server.DavStatus("Bearer " + token));
            // A second, separately built view model returns the same token, so the token is not
            // held per instance.
            Assert.Equal(token, await new AuthServiceVM().GetAccessToken());
        }

        [Fact]
        public async Task ExpiredTokenIsRefreshedUnknownRefreshSignsInAgainAndTheStoreKeepsHolders()
        {
            var config = _server.SsoConfig();
            var tokens = new AuthTokenService(new RegistryTokenStore());
            var service = new AuthService(config, tokens);
            await service.GetAccessToken(Anna);
            var signedIn = tokens.Get(Anna);

            // An expired access token with a valid refresh token must be refreshed. The new token
            // differs from "stale", and the refresh token stays the same.
            tokens.Save(Anna, new TokensDataHolder { AccessToken = "stale", RefreshToken = signedIn.RefreshToken, Expiry = DateTime.Now.AddMinutes(-1) });
            var refreshed = await service.GetAccessToken(Anna);
            Assert.NotEqual("stale", refreshed);
            Assert.Equal(signedIn.RefreshToken, tokens.Get(Anna).RefreshToken);

            // Invalidating clears only the access token. The refresh token survives, and the next
            // call gets a different token that the server accepts.
            service.InvalidateAccessToken(Anna);
            Assert.Null(tokens.Get(Anna).AccessToken);
            Assert.Equal(signedIn.RefreshToken, tokens.Get(Anna).RefreshToken);
            var renewed = await service.GetAccessToken(Anna);
            Assert.NotEqual(refreshed, renewed);
            Assert.Equal(207, _server.DavStatus("Bearer " + renewed));

            // The server does not know this refresh token, and there is no access token. The call
            // ends in a full sign-in, which also replaces the stored refresh token.
            tokens.Save(Anna, new TokensDataHolder { RefreshToken = "unknown", Expiry = DateTime.Now.AddMinutes(-1) });
            var afterSignIn = await service.GetAccessToken(Anna);
            Assert.Equal(207, _server.DavStatus("Bearer " + afterSignIn));
            Assert.NotEqual("unknown", tokens.Get(Anna).RefreshToken);

            // A new token service over a new registry store reads the same holders, so they were
            // persisted. It gets the config's client id before reading.
            var reloaded = new AuthTokenService(new RegistryTokenStore());
            reloaded.SetClientId(config.ClientId);
            Assert.Equal(afterSignIn, reloaded.Get(Anna).AccessToken);
            Assert.Equal(tokens.Get(Anna).RefreshToken, reloaded.Get(Anna).RefreshToken);
        }

        [Fact]
        public async Task SsoAddressWithoutListenerGivesHttpErrorSso()
        {
            var config = _server.SsoConfig();
            // Nothing listens on the free port, and RetryAttempts of 2 limits how many times the
            // failing call is tried before the error surfaces.
            config.UrlSSO = $"http://127.0.0.1:{WorkspaceFixture.FreePort()}/sso";
            config.RetryAttempts = 2;
            var service = new AuthService(config, new AuthTokenService(new RegistryTokenStore()));
            var error = await Assert.ThrowsAsync<AuthException>(() => service.GetAccessToken(Anna));
            Assert.Equal(AuthExceptionStatus.HttpErrorSso, error.Status);
        }

        [Fact]
        public async Task CallbackReturnsTheCodeOfTheExpectedStateOnly()
        {
            var address = $"http://localhost:{WorkspaceFixture.FreePort()}/";
            using (var callback = new AuthCallbackService(address, 10000))
            using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) })
            {
                callback.Start();
                var result = callback.GetResultCode("expected");
                // The request with another state is fired without awaiting. ContinueWith observes
                // its exception, so the request's exception never goes unobserved.
                _ = client.GetAsync(address + "?state=other&code=wrong").ContinueWith(t => t.Exception);
                await Task.Delay(300);
                // After 300 ms the pending code must still be incomplete, which shows that the
                // mismatched state was ignored.
                Assert.False(result.IsCompleted);
                // The matching state completes the code with "right", and the page the browser
                // gets back mentions Outlook.
                var answer = await client.GetAsync(address + "?state=expected&code=right");
                Assert.Equal("right", await result);
                Assert.Contains("Outlook", await answer.Content.ReadAsStringAsync());
            }
        }

        [Fact]
        public void LoginAddressCarriesTheScopesAndTheStateEncodedOnce()
        {
            // The generator type is looked up by name and built by reflection from four string
            // arguments.
            var generatorType = typeof(AuthService).Assembly.GetType("AuthManager.AuthLogin.AuthLoginUrlGenerator");
            var generator = Activator.CreateInstance(generatorType, "http://localhost/login", "client", "http://localhost:5000", "userinfo caldav.api");
            var address = new Uri((string)generatorType.GetMethod("GetFullUri").Invoke(generator, null));
            // Each query pair is split on "=" and URL-decoded exactly once. The space in "userinfo
            // caldav.api", encoded once, decodes back to a space. A value encoded twice would
            // still hold an escape after one decode and fail both comparisons.
            var query = address.Query.TrimStart('?').Split('&').Select(pair => pair.Split('='))
                .ToDictionary(pair => pair[0], pair => WebUtility.UrlDecode(pair[1]));
            Assert.Equal("userinfo caldav.api", query["scope"]);
            Assert.Equal(generatorType.GetMethod("GetParamState").Invoke(generator, null), query["state"]);
        }

        [Fact]
        public async Task CallbackEndsWithTimeoutWhenNothingComes()
        {
            // Given 300 ms and no incoming request, GetResultCode must fail with
            // CallbackTimeoutError.
            using (var callback = new AuthCallbackService($"http://localhost:{WorkspaceFixture.FreePort()}", 300))
            {
                callback.Start();
                var error = await Assert.ThrowsAsync<AuthException>(() => callback.GetResultCode("state"));
                Assert.Equal(AuthExceptionStatus.CallbackTimeoutError, error.Status);
            }
        }
    }
}
