/*
 * Wraps a WebException, records the calling method name plus the response URI, and pulls the HTTP
 * status code and its trailing text out of the message.
 */
using System.Net;
using System.Text.RegularExpressions;

namespace WebClientExtensions;

public class ClientWebException : WebException
{
    public ClientWebException(WebException ex, string methodName)
    {
        MethodRequest = methodName;
        if (ex.Response != null)
            MethodRequest = MethodRequest + " " + ex.Response.ResponseUri?.ToString();

        TextError = ex.Message;
        // For example, "...: (404) Not Found." gives ErrorNumber 404 and ErrorText "Not Found."
        var regex = new Regex(@": \((\d{3})\)");
        var match = regex.Match(ex.Message);
        // Without a match, ErrorText stays null and ErrorNumber stays 0.
        if (!match.Success)
            return;

        ErrorText = ex.Message.Substring(match.Groups[0].Index + match.Groups[0].Length).Trim();
        ErrorNumber = int.Parse(match.Groups[1].Value);
    }

    public string ErrorText { get; }
    public int ErrorNumber { get; }
    public string TextError { get; }
    public string MethodRequest { get; }
}
