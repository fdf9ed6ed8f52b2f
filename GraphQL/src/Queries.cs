/*
 * Builds GraphQL requests as JSON fragments and posts them with a bearer token, allowing one
 * retry. The calendar and free/busy methods fill in the operation name, variables and query text,
 * then pass the fragment to QueryAsync with the configured URL. QueryAsync wraps it in braces,
 * posts it, checks the reply's errors array and drops the access token on authorization failures.
 * Callers get the raw JSON string and deserialize it themselves.
 */
using AuthManager;
using GraphQL.Formatter;
using GraphQL.URL;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using WebClientExtensions;

namespace GraphQL
{
    public class Queries
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IAuthServiceVM _authService;
        private readonly IAddressProvider _urlProvider;
        /// <summary>
        /// Starts as this class's logger; ReInitLogger swaps it, but InvalidateAccessToken still
        /// warns through the static Logger.
        /// </summary>
        private Logger _logger = Logger;
        private readonly string _authErrorType = "unauthorized";
        /// <summary>
        /// Total passes QueryAsync makes: one attempt plus one retry.
        /// </summary>
        private readonly int _badAuthTriesMax = 2;

        public Queries(IAuthServiceVM authService, IAddressProvider urlProvider)
        {
            _authService = authService;
            _urlProvider = urlProvider;
        }

        public void ReInitLogger(Logger logger)
        {
            _logger = logger;
        }

        public async Task<string> GetCalendarOwnerAsync(string calendarId)
        {
            if (_logger.IsDebugEnabled)
                _logger.Debug("Получение владельца календаря c id=" + calendarId);

            // Verbatim interpolation turns doubled braces and quotes into single ones, while the
            // \n sequences stay as backslash-n, which the JSON parser reads as newlines inside the
            // query text. DataResponse maps only uid and owner of the requested fields.
            var query = $@"
                ""operationName"": ""Calendar"",
                ""variables"": {{
                    ""uid"": ""{calendarId}""
                }},
                ""query"": ""query Calendar($uid: UID!) {{\n  calendar(uid: $uid) {{\n    uid\n    title\n    description\n    type\n    access\n    isMLCostil\n    isDefault\n    color\n    freebusyEnabled\n    shareReminders\n    receiveSharedReminders\n    sharingToken {{\n      token\n      __typename\n    }}\n    owner {{\n      email\n      name\n      __typename\n    }}\n    attendees(inviteTypes: [DIRECT]) {{\n      user {{\n        name\n        email\n        __typename\n      }}\n      access\n      status\n      __typename\n    }}\n    reminders {{\n      type\n      interval\n      __typename\n    }}\n    sync {{\n      URL\n      __typename\n    }}\n    __typename\n  }}\n}}\n""
            ";
            return await QueryAsync(query, _urlProvider.GetUrl());
        }

        public async Task<string> GetFreeBusyAsync(IEnumerable<string> users, DateTime start, DateTime end)
        {
            // Converted to UTC with milliseconds and a Z suffix, e.g. 10:00 local in a UTC+3 zone
            // becomes 07:00:00.000Z.
            string fromString = start.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
            string toString = end.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ");

            // Each user is wrapped in double quotes and joined with commas; an empty list yields
            // an empty forUsers array, as CheckConnection sends.
            string query = $@"
                ""operationName"": ""FreebusyQuery"",
                ""variables"": {{
                    ""from"": ""{fromString}"",
                    ""to"": ""{toString}"",
                    ""forUsers"": [
                        {string.Join(",", users.Select(user => "\"" + user + "\""))}
                    ]
                }},
                ""query"": ""query FreebusyQuery($from: Time!, $to: Time!, $forUsers: [String!]!, $excludeUID: UID, $excludeRecurrenceDate: Time) {{\n  freebusy(\n    from: $from\n    to: $to\n    forUsers: $forUsers\n    excludeUID: $excludeUID\n    excludeRecurrenceDate: $excludeRecurrenceDate\n  ) {{\n    user\n    freebusy {{\n      from\n      to\n      __typename\n    }}\n    __typename\n  }}\n}}\n""
            ";
            return await QueryAsync(query, _urlProvider.GetUrl());
        }

        public async Task<string> QueryAsync(string query, string url)
        {
            // Counts failed passes; with a limit of 2, pass 0 swallows its failure and pass 1
            // throws it, so the loop ends by returning or throwing.
            int badAuthTries = 0;
            while (badAuthTries < _badAuthTriesMax)
            {
                // Fetched each pass, after any invalidation made on the previous pass.
                string accessToken = await _authService.GetAccessToken();
                using (var webClient = new AutomaticDecompressionWebClient())
                {
                    // The fragments lack outer braces; this makes them one JSON object.
                    string queryBody = $"{{ {query} }}";
                    webClient.Headers.Add(HttpRequestHeader.Authorization, $"Bearer {accessToken}");
                    webClient.Headers.Add(HttpRequestHeader.ContentType, $"application/json");

                    if (_logger.IsDebugEnabled)
                        _logger.Debug($"Запрос: {url}\r\nТело запроса: {queryBody}");

                    try
                    {
                        string responseBody = await webClient.UploadStringTaskAsync(url, "POST", queryBody);

                        if (_logger.IsDebugEnabled)
                            _logger.Debug($"Ответ: {responseBody}");

                        // An HTTP success can still carry GraphQL errors, and any of them, not
                        // only authorization errors, costs a pass.
                        var error = CheckErrors(responseBody);
                        if (string.IsNullOrEmpty(error))
                            return responseBody;

                        // On the last pass the joined error messages become the exception text.
                        if (badAuthTries >= _badAuthTriesMax - 1)
                            throw new Exception(error);
                    }
                    catch (WebException error)
                    {
                        // Only 401 and 403 responses drop the token; other web failures, including
                        // ones without a response, are retried without invalidation.
                        if (error.Response is HttpWebResponse httpWebResponse)
                        {
                            HttpStatusCode httpStatusCode = httpWebResponse.StatusCode;

                            if (httpStatusCode == HttpStatusCode.Unauthorized || httpStatusCode == HttpStatusCode.Forbidden)
                               InvalidateAccessToken();
                        }

                        // On the last pass the web error is rethrown wrapped together with the
                        // HTTP method.
                        if (badAuthTries >= _badAuthTriesMax - 1)
                            throw new ClientWebException(error, "POST");
                    }
                    badAuthTries++;
                }
            }

            throw new Exception("WebDav GraphQL error");
        }

        private string CheckErrors(string response)
        {
            // Only the errors array is read; a null or empty array means success and yields null.
            Error[] errors = GraphQLRootErrors.Deserialize(response).Errors;
            if (errors == null)
                return null;

            if (errors != null && errors.Length == 0)
                return null;

            // Any error whose extensions type is unauthorized drops the token, even when other
            // errors come with it.
            if (errors.FirstOrDefault(item => item.Extensions?.Type == _authErrorType) != null)
                InvalidateAccessToken();

            return string.Join("\r\n", errors.Select(item => item.Message));
        }

        private void InvalidateAccessToken()
        {
            Logger.Warn("Произошла ошибка авторизации в GraphQL. Access-токен будет сброшен.");
            // QueryAsync's next pass then calls GetAccessToken again.
            _authService.InvalidateAccessToken();
        }
    }
}
