/*
 * Tests the GraphQL services against the fixture: calendar owners, free/busy data and the
 * connection check. AuthServiceVM reads tokens through the profile that UseProfile stores. The
 * Queries tests swap in DelegateAuth to watch how often a token is invalidated while a rejected
 * query is retried.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AuthManager;
using AuthManager.Credentials.TokenService;
using AuthManager.Credentials.TokenStore;
using Configuration;
using GraphQL;
using GraphQL.URL;
using Xunit;

namespace WmTests
{
    [Collection("workspace")]
    public class GraphQLTests
    {
        private const string Anna = "anna@example.test";
        private const string Boris = "boris@example.test";
        private readonly WorkspaceFixture _server;

        public GraphQLTests(WorkspaceFixture server)
        {
            _server = server;
        }

        [Fact]
        public async Task CalendarOwnerIsTheOneTheDataNames()
        {
            _server.UseProfile(Anna);
            // Calendar 2 is the shared one, and its owner is the other user.
            var owner = await new CalendarService(new AuthServiceVM()).GetCalendarOwner(_server.Uid("calendars", 2));
            Assert.Equal(Boris, owner.Email);
            Assert.Equal("Борис Иванов", owner.Name);
        }

        [Fact]
        public async Task FreeBusyGivesIntervalsInsideTheRangeOnly()
        {
            _server.UseProfile(Anna);
            // The day is fixed at UTC+3 and compared in UTC, so the result does not depend on the
            // machine's time zone.
            var day = new DateTimeOffset(2026, 12, 15, 0, 0, 0, TimeSpan.FromHours(3));
            var data = await new FreeBusyService(new AuthServiceVM())
                .GetFreeBusyDataAsync(new[] { "Anna@Example.test", Boris }, day.LocalDateTime, day.AddDays(1).LocalDateTime);

            // The first address differs from the constant only in case, yet the result is looked
            // up under the constant.
            var anna = data.FreeBusy.Single(e => e.User == Anna).FreeBusy.Single();
            Assert.Equal(day.AddHours(9.25).UtcDateTime, anna.From.ToUniversalTime());
            Assert.Equal(day.AddHours(11 + 40 / 60.0).UtcDateTime, anna.To.ToUniversalTime());
            // The other user has exactly one interval inside the day.
            Assert.Single(data.FreeBusy.Single(e => e.User == Boris).FreeBusy);
        }

        [Fact]
        public async Task FreeBusyWithoutAddressesSendsNothing()
        {
            var settings = _server.UseProfile(Anna);
            // The saved GraphQL address points at a free port, so any request sent would fail.
            // With no addresses, FreeBusy comes back null.
            settings.GraphQlAddress = $"http://127.0.0.1:{WorkspaceFixture.FreePort()}/graphql";
            SettingsProvider.SaveWithoutEventEmit(settings);
            var data = await new FreeBusyService(new AuthServiceVM())
                .GetFreeBusyDataAsync(Enumerable.Empty<string>(), DateTime.Today, DateTime.Today.AddDays(1));
            Assert.Null(data.FreeBusy);
        }

        [Fact]
        public async Task CheckConnectionAgainstTheServerAndWhereNothingListens()
        {
            _server.UseProfile(Anna);
            var connected = await new GraphQLService(new AuthServiceVM(), new StaticAddressProvider(_server.Url + "/graphql")).CheckConnection();
            Assert.True(connected.IsConnected);

            var deadAddress = $"http://127.0.0.1:{WorkspaceFixture.FreePort()}/graphql";
            var failed = await new GraphQLService(new AuthServiceVM(), new StaticAddressProvider(deadAddress)).CheckConnection();
            Assert.False(failed.IsConnected);
            // The failure message must name the address that was tried.
            Assert.Contains(deadAddress, failed.Message);
        }

        [Fact]
        public async Task UnauthorizedAnswerInvalidatesTokenAndTheRetryUsesARenewedOne()
        {
            var tokens = new AuthTokenService(new RegistryTokenStore());
            var service = new AuthService(_server.SsoConfig(), tokens);
            await service.GetAccessToken(Anna);
            // The stale token's expiry is an hour ahead, so it is handed out unchanged and the
            // first query carries a token the server rejects.
            tokens.Save(Anna, new TokensDataHolder { AccessToken = "stale", RefreshToken = tokens.Get(Anna).RefreshToken, Expiry = DateTime.Now.AddHours(1) });

            var auth = new DelegateAuth(() => service.GetAccessToken(Anna), () => service.InvalidateAccessToken(Anna));
            var answer = await new Queries(auth, new StaticAddressProvider(_server.Url + "/graphql")).GetCalendarOwnerAsync(_server.Uid("calendars", 0));
            Assert.Contains(Anna, answer);
            // One invalidation, followed by a retry with the renewed token, makes the query
            // succeed. The store then holds a token other than "stale".
            Assert.Equal(1, auth.Invalidations);
            Assert.NotEqual("stale", tokens.Get(Anna).AccessToken);
        }

        [Fact]
        public async Task FailedRetryThrowsTheServerMessage()
        {
            // The token is always "bad", so both attempts are rejected. That gives two
            // invalidations and an exception with the server's message.
            var auth = new DelegateAuth(() => Task.FromResult("bad"), () => { });
            var queries = new Queries(auth, new StaticAddressProvider(_server.Url + "/graphql"));
            var error = await Assert.ThrowsAsync<Exception>(() => queries.GetCalendarOwnerAsync(_server.Uid("calendars", 0)));
            Assert.Equal("access token is unknown or expired", error.Message);
            Assert.Equal(2, auth.Invalidations);
        }

        /// <summary>
        /// DelegateAuth counts each invalidation before forwarding it to the given action.
        /// </summary>
        private class DelegateAuth : IAuthServiceVM
        {
            private readonly Func<Task<string>> _getToken;
            private readonly Action _invalidate;
            public int Invalidations;

            public DelegateAuth(Func<Task<string>> getToken, Action invalidate)
            {
                _getToken = getToken;
                _invalidate = invalidate;
            }

            public Task<string> GetAccessToken() => _getToken();

            public void InvalidateAccessToken()
            {
                Invalidations++;
                _invalidate();
            }
        }
    }
}
