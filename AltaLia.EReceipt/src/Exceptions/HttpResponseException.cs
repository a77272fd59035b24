/*
 * Exception that strips every double-quote character from its message before storing it.
 */
using System;

namespace AltaLia.EReceipt.Exceptions
{
    public class HttpResponseException : Exception
    {
        public HttpResponseException(string message)
            : base(message.Replace("\"", "")) { }

    }
}
