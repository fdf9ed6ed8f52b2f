namespace GraphQL.URL
{
    /// <summary>
    /// Always gives the address it was created with, e.g. one typed in a settings form.
    /// </summary>
    public class StaticAddressProvider : IAddressProvider
    {
        private readonly string _url;

        public StaticAddressProvider(string url)
        {
            _url = url;
        }

        public string GetUrl() => _url;
    }
}
