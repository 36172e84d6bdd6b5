/*
 * Choice between leaving data as it is and Base64 encoding.
 */
namespace QuabeNix.Foundation.Integration
{
    public enum IntegrationEncoding
    {
        None,
        Base64
    }
}
