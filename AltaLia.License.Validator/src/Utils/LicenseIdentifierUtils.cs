using AltaLia.HardwareId;

namespace AltaLia.License.Validator.Utils
{
    public static class LicenseIdentifierUtils
    {
	    /// <summary>
	    /// Passes null as the side string, the same as GenerateLicenseIdentifier(null, type).
	    /// </summary>
	    public static string GenerateLicenseIdentifierByDevice(DeviceType type)
	    {
		    return new HardwareIdGenerator().GetHardwareId(type, null);
	    }

	    /// <summary>
	    /// Each call creates a new HardwareIdGenerator; no state is shared between calls.
	    /// </summary>
	    public static string GenerateLicenseIdentifierByString(string value)
        {
            return new HardwareIdGenerator().GetHardwareId(value);
        }

        /// <summary>
        /// Generate product hardware id
        /// </summary>
        /// <param name="sideString"> Text to add to product hardware id for this license </param>
        /// <param name="type">Set  at ASP.NET server application</param>
        public static string GenerateLicenseIdentifier(string sideString, DeviceType type)
        {
            return new HardwareIdGenerator().GetHardwareId(type, sideString);
        }  
    }
}
