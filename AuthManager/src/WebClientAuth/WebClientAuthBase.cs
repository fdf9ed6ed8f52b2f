/*
 * SendForm builds a form body, SendRequest posts it with a fresh HttpClient for each attempt, and
 * the JSON answer is deserialized into the caller's type. An error status, an empty body, a
 * timeout or a transport failure becomes an AuthException. Each one is logged as a warning and
 * replaced by the next attempt's result, and only the last is thrown. Other exceptions leave at
 * once without a retry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using AuthManager.Exceptions;
using Newtonsoft.Json;
using NLog;

namespace AuthManager.WebClientAuth
{
    /// <summary>
    /// Sends a request body to one auth endpoint. Each attempt waits at most timeoutSec; a failed
    /// attempt is repeated until retryAttempts attempts are spent, then the last error is thrown.
    /// </summary>
    public abstract class WebClientAuthBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly string _url;
        private readonly string _method;
        private readonly int _timeoutSec;
        private readonly int _retryAttempts;

        protected string HeaderContentType { get; set; } = @"application/x-www-form-urlencoded";

        protected WebClientAuthBase(string url, string method, int timeoutSec, int retryAttempts)
        {
            _url = url;
            _method = method;
            _timeoutSec = timeoutSec;
            _retryAttempts = retryAttempts;
        }

        protected async Task<string> SendRequest(string content)
        {
            AuthException error = null;
            // Math.Max makes zero or negative retry counts still send once: 0 gives one attempt, 3
            // gives three. So error is never null at the throw.
            for (int attempt = 0; attempt < Math.Max(1, _retryAttempts); attempt++)
            {
                try
                {
                    // The client's Timeout bounds this attempt alone, because every attempt gets
                    // its own client.
                    using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(_timeoutSec) })
                    using (var request = new HttpRequestMessage(new HttpMethod(_method), _url))
                    {
                        request.Content = new StringContent(content, Encoding.UTF8, HeaderContentType);
                        using (var response = await client.SendAsync(request))
                        {
                            var body = await response.Content.ReadAsStringAsync();
                            if (!response.IsSuccessStatusCode)
                                error = AuthException.CreateHttpError($"({(int)response.StatusCode}) {response.ReasonPhrase}\r\n{body}", _url);
                            else if (string.IsNullOrEmpty(body))
                                error = AuthException.CreateEmptyBody(_url);
                            else
                                return body;
                        }
                    }
                }
                catch (TaskCanceledException)
                {
                    // HttpClient signals an expired Timeout with TaskCanceledException, so it is
                    // reported as a timeout.
                    error = AuthException.CreateTimeout(_url);
                }
                catch (HttpRequestException e)
                {
                    // Takes the inner exception's text when there is one, since
                    // HttpRequestException wraps the underlying network error.
                    error = AuthException.CreateHttpError(e.InnerException?.Message ?? e.Message, _url);
                }
                // Reached only after a failed attempt. A success returns from inside the loop.
                Logger.Warn($"Попытка {attempt + 1} запроса к {_url} не удалась: {error.Message}");
            }
            throw error;
        }

        /// <summary>
        /// Sends the fields form-encoded and reads the JSON answer; unreadable JSON is a JsonError.
        /// </summary>
        protected async Task<T> SendForm<T>(IDictionary<string, string> fields)
        {
            // Keys are joined as given and only the values are URL-encoded, e.g. code "a b"
            // becomes code=a+b.
            var responseStr = await SendRequest(string.Join("&",
                fields.Select(item => item.Key + "=" + WebUtility.UrlEncode(item.Value))));
            try
            {
                return JsonConvert.DeserializeObject<T>(responseStr);
            }
            catch (Exception e)
            {
                // The raw answer is kept in the error, so an unexpected body can be seen.
                throw AuthException.CreateJsonError(e.Message, responseStr);
            }
        }
    }
}
