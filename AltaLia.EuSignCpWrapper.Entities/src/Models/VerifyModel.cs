/*
 * Holds a verification result, which is the container type, the signed data and the signer's
 * details, along with helpers that read the data as text.
 */
using AltaLia.EuSignCpWrapper.Entities.Enums;
using System.Text;

namespace AltaLia.EuSignCpWrapper.Entities.Models
{
    public class VerifyModel
    {
        public SignContainerType SignContainerType { get; set; }

        public byte[] Data { get; set; }

        public SignInfo SignInfo { get; set; }

        /// <summary>
        /// Returns null for null or empty Data instead of an empty string.
        /// </summary>
        public string ConvertDataToString(Encoding encoding)
        {
            return (Data != null && Data.Length > 0) ? encoding.GetString(Data) : null;
        }

        /// <summary>
        /// Uses code page 1251 by default; on .NET Core and later, that code page is available only
        /// once a code-pages encoding provider is registered.
        /// </summary>
        public override string ToString()
        {
            return ToString(Encoding.GetEncoding(1251));
        }

        /// <summary>
        /// Unlike ConvertDataToString, this passes Data straight to GetString, so a null Data
        /// throws instead of giving null, and empty Data gives an empty string.
        /// </summary>
        public string ToString(Encoding encoding)
        {
            return encoding.GetString(Data);
        }
    }
}
