namespace AltaLia.EuSignCpWrapper.Entities.Enums
{
    /// <summary>
    /// UNKNOWN uses 65535, the same out-of-range marker as EU_ERROR_UNKNOWN, so it cannot clash
    /// with a real container index.
    /// </summary>
    public enum SignContainerType
    {
        CADES = 0,
        PADES = 1,
        XADES = 2,
        ASICS = 3,
        ASICE = 4,
        RAW = 5,
        UNKNOWN = 65535
    }
}
