namespace AltaLia.EuSignCpWrapper.Entities.Enums
{
    /// <summary>
    /// Unknown uses 65535, the same out-of-range marker as EU_ERROR_UNKNOWN, so it cannot clash
    /// with a real container index.
    /// </summary>
    public enum SignContainerType
    {
        Binary = 0,
        PDF = 1,
        XAdES = 2,
        ASiC_S = 3,
        ASiC = 4,
        Raw = 5,
        Unknown = 65535
    }
}
