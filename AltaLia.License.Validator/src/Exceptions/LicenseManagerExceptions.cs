/*
 * A plain exception type whose three constructors pass message and inner exception straight to
 * Exception.
 */
using System;

namespace AltaLia.License.Validator.Exceptions
{
    public class LicenseManagerExceptions : Exception
    {
        public LicenseManagerExceptions()
        {
        }

        public LicenseManagerExceptions(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Keeps the underlying failure reachable through InnerException when wrapping it.
        /// </summary>
        public LicenseManagerExceptions(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
