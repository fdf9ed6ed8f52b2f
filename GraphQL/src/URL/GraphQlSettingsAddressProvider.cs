/*
 * Supplies the GraphQL endpoint from the application settings, calling SettingsProvider.Load on
 * every GetUrl call.
 */
using Configuration;
using System;

namespace GraphQL.URL
{
    public class GraphQlSettingsAddressProvider : IAddressProvider
    {
        public string GetUrl()
        {
            var graphQlAddress = SettingsProvider.Load().GraphQlAddress;
            // A null or empty address throws instead of returning, so this provider only returns
            // non-empty URLs.
            if (string.IsNullOrEmpty(graphQlAddress))
                throw new Exception("В настройках не задан адрес GraphQL сервера VK WorkSpace");
            else return graphQlAddress;
        }
    }
}
