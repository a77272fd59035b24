/*
 * Exception type for license errors, with empty and message-only constructors.
 */
using System;

namespace AltaLia.EReceipt.Models.Exceptions
{
    public class LicenseException : Exception
    {
        public LicenseException() { }

        public LicenseException(string message) : base(message)
        {
        }
    }
}
