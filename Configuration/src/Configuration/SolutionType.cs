/*
 * Enums for the stored deployment kind and a transport security option.
 */
namespace Configuration
{
    public enum SolutionType
    {
        OnPrem,
        Saas
    }
    public enum TransportSecurity
    {
        None,
        SslTls
    }
}
