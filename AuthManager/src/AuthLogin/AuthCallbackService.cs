/*
 * Runs a local HttpListener that waits for the OAuth2 redirect and returns its code query value
 * once the state value matches. GetResultCode arms a timer from the configured milliseconds. When
 * the timer fires, StopByTimeout sets a flag and stops the listener, so the pending
 * GetContextAsync throws. The catch then reports a timeout if the flag is set and a user cancel
 * otherwise, which is also what a Stop from elsewhere produces. Start must run before
 * GetResultCode.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AuthManager.Exceptions;
using NLog;

namespace AuthManager.AuthLogin
{
    public class AuthCallbackService : IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private static readonly string ResponseBody = @"<!DOCTYPE html>
        <html>
            <head>
                <meta charset='utf8'>
                <title>Авторизация</title>
            </head>
            <body style=""font-size: 14pt; font-family: Arial;"">
                <div>Вы можете закрыть это окно и вернуться в Outlook.</div>
            </body>
        </html>";

        private readonly HttpListener _server;
        private bool _isTimeoutDone;
        private readonly int _waitTimeoutMs;
        private readonly string _localAdress;

        public AuthCallbackService(string localAdress, int waitingMs)
        {
            _waitTimeoutMs = waitingMs;
            if (!localAdress.EndsWith("/"))
            {
                localAdress = localAdress + "/";
            }

            _localAdress = localAdress;
            _server = new HttpListener();
            _server.Prefixes.Add(localAdress);
        }

        public void Start()
        {
            if (Logger.IsDebugEnabled)
                Logger.Debug("Запуск CallBack-сервера для OAuth2 на " + _localAdress);
            _server.Start();
        }

        public void Stop()
        {
            if (Logger.IsDebugEnabled)
                Logger.Debug("Остановка CallBack-сервера.");
            // Any exception from stopping is swallowed. Stop is reached from the timeout callback,
            // from Dispose and from outside callers, possibly more than once.
            try
            {
                _server.Stop();
            }
            catch
            {
            }
        }

        public async Task<string> GetResultCode(string referenceState)
        {
            // The flag is cleared on each call so that only this call's timer can mark the failure
            // as a timeout.
            _isTimeoutDone = false;
            using var cancellationTokenSource = new CancellationTokenSource(_waitTimeoutMs);

            var cancellationToken = cancellationTokenSource.Token;
            // Disposing the registration on exit keeps a late timer from stopping the listener
            // after a code has been returned.
            using var cancellationTokenRegistration = cancellationToken.Register(StopByTimeout);
            try
            {
                return await GetResultCodeWithLoop(referenceState, cancellationToken);
            }
            catch (Exception)
            {
                // With waitingMs 120000 the message reports 120 seconds. Any other failure,
                // including a listener error the timer did not cause, is reported as a user
                // cancel.
                if (_isTimeoutDone)
                {
                    _isTimeoutDone = false;
                    throw AuthException.CreateCallbackTimeoutError(_waitTimeoutMs);
                }

                throw AuthException.UserCancelError();
            }
        }

        private void StopByTimeout()
        {
            _isTimeoutDone = true;
            Stop();
        }

        private async Task<string> GetResultCodeWithLoop(string referenceState, CancellationToken cancellationToken)
        {
            // The token is checked only between requests. An idle wait ends because the listener
            // is stopped, not because of the token itself.
            while (!cancellationToken.IsCancellationRequested)
            {
                var context = await _server.GetContextAsync();
                var request = context.Request;
                var state = request.QueryString.Get("state");
                var code = request.QueryString.Get("code");
                // Requests whose state differs or that lack a code get an empty answer, and the
                // loop keeps waiting.
                if (referenceState == state && !string.IsNullOrEmpty(code))
                {
                    byte[] buffer = Encoding.UTF8.GetBytes(ResponseBody);
                    HttpListenerResponse response = context.Response;
                    response.ContentLength64 = buffer.Length;
                    Stream output = response.OutputStream;
                    await output.WriteAsync(buffer, 0, buffer.Length);
                    await output.FlushAsync();
                    response.Close();
                    return code;
                }

                context.Response.Close();
            }

            return null;
        }

        public void Dispose()
        {
            Stop();
            _server?.Close();
        }
    }
}
