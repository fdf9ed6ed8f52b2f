/*
 * Values for AuthException.Status; each factory uses one, and the constructor defaults to Other.
 */
namespace AuthManager.Exceptions
{
    public enum AuthExceptionStatus
    {
        Other,
        Timeout,
        HttpError,
        HttpErrorSso,
        EmptyBody,
        JsonError,
        RefreshError,
        CallbackError,
        CallbackTimeoutError,
        UserCancel
    }
}
