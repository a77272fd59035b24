/*
 * Lists two platform kinds, Api as zero and Application as one.
 */
namespace AltaLia.License.SharedModels
{
    public enum PlatformType
    {
        Api,
        Application,
    }
}
