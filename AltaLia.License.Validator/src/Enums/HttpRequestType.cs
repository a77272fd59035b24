/*
 * HTTP verbs for license server commands; Post and Put carry bodies.
 */
namespace AltaLia.License.Validator.Enums
{
    public enum HttpRequestType
    {
        Get,
        Post,
        Put,
        Delete,
    }
}
