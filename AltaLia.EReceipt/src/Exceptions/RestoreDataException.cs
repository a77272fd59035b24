/*
 * Declares an exception type carrying a message and, optionally, a wrapped inner exception.
 */
using System;

namespace AltaLia.EReceipt.Exceptions
{
	public class RestoreDataException : Exception
	{
		public RestoreDataException(string message) : base(message) { }
		public RestoreDataException(string message, Exception ex) : base(message, ex) { }

	}
}
