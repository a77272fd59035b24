namespace AltaLia.EReceipt.Enums
{
    /// <summary>
    /// Represents the status of license
    /// based on HardwareId of the device
    /// </summary>
    public enum LicenseStatus
    {
        /// <summary>
        /// License can't be applied
        /// </summary>
        InvalidLicense,
        /// <summary>
        /// Licence is valid
        /// </summary>
        Valid,
        /// <summary>
        /// Licence date is expired
        /// </summary>
        DateExpared, 
        /// <summary>
        /// Licence is bounded to another HardwareId
        /// </summary>
        HardwareIdInvalid, 
    }
}
