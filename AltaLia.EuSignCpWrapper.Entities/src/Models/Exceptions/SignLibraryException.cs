/*
 * Exception that carries the library's numeric result code next to its message; ErrorCode is set
 * only by the constructor.
 */
using System;

namespace AltaLia.EuSignCpWrapper.Entities.Models.Exceptions
{
    public class SignLibraryException : Exception
    {
        public int ErrorCode { get; private set; }

        public SignLibraryException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }
    }
}
