// Stand-in for the sync library's WebDAV access (CalDavSynchronizer.DataAccess), which no package
// registry serves. Real work: HTTP requests to the server (Basic when basic authentication is
// asked, otherwise Bearer) and discovery of calendars and address books by PROPFIND
// (current-user-principal, the home set, then a Depth 1 listing of the home).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using CalDavSynchronizer.Contracts;
using CalDavSynchronizer.Utilities;

namespace CalDavSynchronizer.DataAccess
{
    /// <summary>
    /// Token source of the workspace adapter.
    /// </summary>
    public interface IAuthService
    {
        string GetAccessToken();
    }

    public interface IWebDavClient
    {
        Task<XmlDocument> ExecuteWebDavRequestAndReadResponse(Uri url, string httpMethod, int? depth, string ifMatch,
            string ifNoneMatch, string mediaType, string requestBody);
    }

    public class WebDavClientException : Exception
    {
        public WebDavClientException(Uri url, int statusCode, string reasonPhrase)
            : base($"Response status code does not indicate success: '{statusCode}' ('{reasonPhrase}'). {url}")
        {
        }
    }

    internal class WebDavClient : IWebDavClient
    {
        private readonly HttpClient _httpClient;
        private readonly string _userName;
        private readonly SecureString _password;
        private readonly bool _useBasicAuthentication;
        private readonly IAuthService _authService;

        public WebDavClient(string userName, SecureString password, TimeSpan timeout, bool useBasicAuthentication, IAuthService authService)
        {
            _httpClient = new HttpClient { Timeout = timeout };
            _userName = userName;
            _password = password;
            _useBasicAuthentication = useBasicAuthentication;
            _authService = authService;
        }

        public async Task<XmlDocument> ExecuteWebDavRequestAndReadResponse(Uri url, string httpMethod, int? depth,
            string ifMatch, string ifNoneMatch, string mediaType, string requestBody)
        {
            using (var request = new HttpRequestMessage(new HttpMethod(httpMethod), url))
            {
                if (depth != null) request.Headers.Add("Depth", depth.ToString());
                if (ifMatch != null) request.Headers.TryAddWithoutValidation("If-Match", ifMatch);
                if (ifNoneMatch != null) request.Headers.TryAddWithoutValidation("If-None-Match", ifNoneMatch);
                var password = SecureStringUtility.ToUnsecureString(_password);
                request.Headers.Authorization = _useBasicAuthentication
                    ? new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(_userName + ":" + password)))
                    : new AuthenticationHeaderValue("Bearer", _authService == null ? password : await Task.Run(() => _authService.GetAccessToken()));
                if (requestBody != null)
                    request.Content = new StringContent(requestBody, Encoding.UTF8, mediaType);
                using (var response = await _httpClient.SendAsync(request))
                {
                    if (!response.IsSuccessStatusCode)
                        throw new WebDavClientException(url, (int)response.StatusCode, response.ReasonPhrase);
                    var document = new XmlDocument();
                    var body = await response.Content.ReadAsStringAsync();
                    if (body.Length > 0)
                        document.LoadXml(body);
                    return document;
                }
            }
        }
    }

    [Flags]
    public enum AccessPrivileges
    {
        Read = 1,
        All = 15
    }

    public class CalendarOwnerProperties
    {
        public CalendarOwnerProperties(string calendarOwnerEmail, bool isSharedCalendar)
        {
            CalendarOwnerEmail = calendarOwnerEmail;
            IsSharedCalendar = isSharedCalendar;
        }

        public string CalendarOwnerEmail { get; }

        public bool IsSharedCalendar { get; }
    }

    public class CalendarData
    {
        public CalendarData(Uri uri, string name, string color, AccessPrivileges privileges, int order,
            CalendarOwnerProperties ownerProperties)
        {
            Uri = uri;
            Name = name;
            Color = color;
            Privileges = privileges;
            Order = order;
            OwnerProperties = ownerProperties;
        }

        public Uri Uri { get; }
        public string Name { get; }
        public string Color { get; }
        public AccessPrivileges Privileges { get; }
        public int Order { get; }
        public CalendarOwnerProperties OwnerProperties { get; }
    }

    public class AddressBookData
    {
        public AddressBookData(Uri uri, string name)
        {
            Uri = uri;
            Name = name;
        }

        public Uri Uri { get; }
        public string Name { get; }
    }

    public class CalDavResources
    {
        public CalDavResources(IReadOnlyList<CalendarData> calendarResources)
        {
            CalendarResources = calendarResources;
        }

        public IReadOnlyList<CalendarData> CalendarResources { get; }
    }

    /// <summary>
    /// Discovery shared by CalDAV and CardDAV: principal, home set, then the home's collections of
    /// one resource type.
    /// </summary>
    public abstract class WebDavDataAccess
    {
        private static readonly XmlNamespaceManager Namespaces = CreateNamespaces();
        private readonly Uri _serverUrl;
        private readonly IWebDavClient _webDavClient;

        protected WebDavDataAccess(Uri serverUrl, IWebDavClient webDavClient)
        {
            _serverUrl = serverUrl;
            _webDavClient = webDavClient;
        }

        private static XmlNamespaceManager CreateNamespaces()
        {
            var namespaces = new XmlNamespaceManager(new NameTable());
            namespaces.AddNamespace("D", "DAV:");
            namespaces.AddNamespace("C", "urn:ietf:params:xml:ns:caldav");
            namespaces.AddNamespace("CR", "urn:ietf:params:xml:ns:carddav");
            namespaces.AddNamespace("I", "http://apple.com/ns/ical/");
            return namespaces;
        }

        protected async Task<List<(Uri Uri, XmlNode Prop, AccessPrivileges Privileges)>> GetCollections(
            string wellKnownName, bool useWellKnownUrl, string homeSet, string resourceType, string props)
        {
            var start = useWellKnownUrl ? new Uri(_serverUrl, "/.well-known/" + wellKnownName) : _serverUrl;
            var principal = await GetHref(start, "<D:current-user-principal/>", "D:current-user-principal");
            var home = await GetHref(principal, $"<{homeSet}/>", homeSet);
            var listing = await Propfind(home, 1,
                $"<D:resourcetype/><D:displayname/><D:current-user-privilege-set/>{props}");
            var collections = new List<(Uri, XmlNode, AccessPrivileges)>();
            foreach (XmlNode response in listing.SelectNodes("//D:response", Namespaces))
            {
                var prop = response.SelectSingleNode("D:propstat[contains(D:status, '200')]/D:prop", Namespaces);
                if (prop?.SelectSingleNode($"D:resourcetype/{resourceType}", Namespaces) == null)
                    continue;
                var privileges = prop.SelectSingleNode("D:current-user-privilege-set/D:privilege/*[local-name()='all' or local-name()='write']", Namespaces) != null
                    ? AccessPrivileges.All
                    : AccessPrivileges.Read;
                collections.Add((new Uri(home, response.SelectSingleNode("D:href", Namespaces).InnerText), prop, privileges));
            }
            return collections;
        }

        protected static string Text(XmlNode prop, string name) => prop.SelectSingleNode(name, Namespaces)?.InnerText;

        private async Task<Uri> GetHref(Uri url, string prop, string name)
        {
            var document = await Propfind(url, 0, prop);
            var href = document.SelectSingleNode($"//D:prop/{name}/D:href", Namespaces)
                       ?? throw new Exception($"{url}: no {name}");
            return new Uri(url, href.InnerText);
        }

        private Task<XmlDocument> Propfind(Uri url, int depth, string props)
        {
            return _webDavClient.ExecuteWebDavRequestAndReadResponse(url, "PROPFIND", depth, null, null, "application/xml",
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><D:propfind xmlns:D=\"DAV:\" xmlns:C=\"urn:ietf:params:xml:ns:caldav\" " +
                $"xmlns:CR=\"urn:ietf:params:xml:ns:carddav\" xmlns:I=\"http://apple.com/ns/ical/\"><D:prop>{props}</D:prop></D:propfind>");
        }
    }

    public class CalDavDataAccess : WebDavDataAccess
    {
        public CalDavDataAccess(Uri serverUrl, IWebDavClient webDavClient) : base(serverUrl, webDavClient)
        {
        }

        /// <summary>
        /// The calendars of the user's home, each with its name, colour, order and privileges.
        /// </summary>
        public async Task<CalDavResources> GetUserResourcesIncludingCalendarProxies(bool useWellKnownUrl)
        {
            // This stub lists only the calendars in the user's own calendar home and passes null
            // owner properties. The library's method also follows the principal's calendar-proxy
            // memberships to add the calendars shared with the user.
            var collections = await GetCollections("caldav", useWellKnownUrl, "C:calendar-home-set", "C:calendar",
                "<I:calendar-color/><I:calendar-order/>");
            return new CalDavResources(collections.Select(c => new CalendarData(c.Uri, Text(c.Prop, "D:displayname"),
                Text(c.Prop, "I:calendar-color"), c.Privileges, int.TryParse(Text(c.Prop, "I:calendar-order"), out var order) ? order : 0,
                null)).ToList());
        }
    }

    public class CardDavDataAccess : WebDavDataAccess
    {
        public CardDavDataAccess(Uri serverUrl, IWebDavClient webDavClient) : base(serverUrl, webDavClient)
        {
        }

        public async Task<IReadOnlyList<AddressBookData>> GetUserAddressBooks(bool useWellKnownUrl)
        {
            var collections = await GetCollections("carddav", useWellKnownUrl, "CR:addressbook-home-set", "CR:addressbook", "");
            return collections.Select(c => new AddressBookData(c.Uri, Text(c.Prop, "D:displayname"))).ToList();
        }
    }
}
