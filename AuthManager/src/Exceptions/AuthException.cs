/*
 * Authorization error whose message always starts with a fixed prefix line and whose Status names
 * the kind of failure. Static factories pair each failure kind with its message format and its
 * status. The plain constructor defaults to Other.
 */
using System;

namespace AuthManager.Exceptions
{
    public class AuthException : Exception
    {
        private static readonly string Prefix = "Ошибка авторизации:\r\n";
        private static readonly int TruncateBodyToLength = 500;
        /// <summary>
        /// Set once in the constructor from the status argument.
        /// </summary>
        public readonly AuthExceptionStatus Status;

        public AuthException(string message, AuthExceptionStatus status = AuthExceptionStatus.Other) :
            base(Prefix + message)
        {
            Status = status;
        }

        public static AuthException CreateTimeout(string url)
        {
            return new AuthException("No answer from " + url, AuthExceptionStatus.Timeout);
        }

        /// <summary>
        /// A null url leaves the first line as just "HttpError: ".
        /// </summary>
        public static AuthException CreateHttpError(string message, string url = null)
        {
            return new AuthException($"HttpError: {url}\r\n{message}", AuthExceptionStatus.HttpError);
        }

        /// <summary>
        /// Only the message is carried over. The new exception gets status HttpErrorSso and no
        /// inner exception.
        /// </summary>
        public static AuthException CreateHttpErrorSso(AuthException authException)
        {
            return new AuthException($"{authException.Message}", AuthExceptionStatus.HttpErrorSso);
        }


        public static AuthException CreateEmptyBody(string url)
        {
            return new AuthException("Empty body from " + url, AuthExceptionStatus.EmptyBody);
        }

        /// <summary>
        /// Json longer than 500 characters is cut: an 800-character body shows its first 500
        /// characters followed by "...". Null json leaves the second line empty.
        /// </summary>
        public static AuthException CreateJsonError(string message, string json = null)
        {
            string content = json?.Length > TruncateBodyToLength
                ? json.Substring(0, TruncateBodyToLength) + "..."
                : json;
            return new AuthException($"Json error: {message}\r\n{content}", AuthExceptionStatus.JsonError);
        }

        public static AuthException CreateRefresh(string message)
        {
            return new AuthException("Refresh Error: " + message, AuthExceptionStatus.RefreshError);
        }

        public static AuthException CreateCallbackServiceError(string message)
        {
            return new AuthException("Callback service error: " + message, AuthExceptionStatus.CallbackError);
        }

        /// <summary>
        /// 90000 ms is reported as "No answer from user by 90 seconds.".
        /// </summary>
        public static AuthException CreateCallbackTimeoutError(int timeoutMs)
        {
            double seconds = TimeSpan.FromMilliseconds(timeoutMs).TotalSeconds;
            return new AuthException(
                $"No answer from user by {seconds} seconds.",
                AuthExceptionStatus.CallbackTimeoutError);
        }

        public static AuthException UserCancelError()
        {
            return new AuthException("Пользователь отменил авторизацию в браузере", AuthExceptionStatus.UserCancel);
        }
    }
}
