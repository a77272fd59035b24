/*
 * Exception for invalid email settings. Reason always returns the same fixed Ukrainian text about
 * incorrectly entered email address data, whatever message is passed in.
 */
using System;

namespace AltaLia.EReceipt.Models.Exceptions
{
    public class ValidateEmailSettingsException : Exception
    {
        public string Reason => "Некоректно введені дані email адреси";

        public ValidateEmailSettingsException() { }

        public ValidateEmailSettingsException(string message) : base(message)
        {
        }
    }
}
