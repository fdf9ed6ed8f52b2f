/*
 * Source of the endpoint URL; Queries asks it on every request and CheckConnection reports it.
 */
namespace GraphQL.URL
{
    public interface IAddressProvider
    {
        string GetUrl();
    }
}
