namespace AltaLia.EuSignCpWrapper.Entities.Enums
{
    /// <summary>
    /// The values are bit flags rather than a sequence. 144 is 128 + 16: the X_Long bit with one
    /// more bit set for including the KCA certificate.
    /// </summary>
    public enum CadesType
    {
        /// <summary>
        /// CMS CAdES_BES
        /// Base Electronic Signature
        /// (basic CAdES profile)
        /// </summary>
        CAdES_BES = 1,

        /// <summary>
        /// CMS CAdES_T
        /// Signature with Time
        /// </summary>
        CAdES_T = 4,

        /// <summary>
        /// CMS CAdES_C
        /// Signature with Complete Validation Data References
        /// </summary>
        CAdES_C = 8,

        /// <summary>
        /// CMS CAdES_X_Long
        /// Signature with Extended Validation Data
        /// </summary>
        CAdES_X_Long = 16,

        /// <summary>
        /// CMS CAdES_X_Long signature with KCA certificate
        /// Signature with Extended Validation Data
        /// </summary>
        CAdES_X_Long_WithKCA = 144
    }
}
