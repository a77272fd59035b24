namespace AltaLia.License.Validator.Enums
{
    /// <summary>
    /// Selects how the identifier stored in a license is compared with the issue value.
    /// </summary>
    public enum LicenseIdentifierType
    {
        /// <summary>
        /// Do not check the license identifier
        /// </summary>
        Default,

        /// <summary>
        /// Generate the license identifier from the value passed manually
        /// </summary>
        String,

        /// <summary>
        /// Generate the license identifier from the device
        /// </summary>
        HardwareId,

        /// <summary>
        /// When identifiers are generated, Mixed falls to the default branch and yields a null
        /// identifier.
        /// </summary>
        Mixed
    }
}
