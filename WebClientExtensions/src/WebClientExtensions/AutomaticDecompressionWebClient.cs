/*
 * A WebClient that decodes strings as UTF-8, asks servers for gzip or deflate bodies, and makes
 * each HTTP request decompress them.
 */
using System.Net;
using System.Text;

namespace WebClientExtensions;

public class AutomaticDecompressionWebClient : WebClient
{
    public AutomaticDecompressionWebClient()
    {
        Encoding = Encoding.UTF8;

        Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip, deflate");
    }

    protected override WebRequest GetWebRequest(Uri address)
    {
        var webRequest = base.GetWebRequest(address);
        // Non-HTTP requests come back unchanged, since only HttpWebRequest has
        // AutomaticDecompression.
        if (webRequest is not HttpWebRequest request)
            return webRequest;

        request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
        return request;
    }
}
