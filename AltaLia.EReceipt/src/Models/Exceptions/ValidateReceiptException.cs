/*
 * Receipt validation exception that carries an error code. The message-only constructor sets the
 * code to Unknown, and GetTypeName returns the enum name, for example "Unknown".
 */
using System;

namespace AltaLia.EReceipt.Models.Exceptions
{
    public class ValidateReceiptException : Exception
    {
        public ValidateReceiptErrorCode Type { get; }
        
        public ValidateReceiptException(string message, ValidateReceiptErrorCode type) : base(message) => Type = type;
        
        public ValidateReceiptException(string message) : base(message) => Type = ValidateReceiptErrorCode.Unknown;
        
        public string GetTypeName() => Type.ToString();
    }
}
