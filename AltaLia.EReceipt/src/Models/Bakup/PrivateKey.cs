/*
 * Describes a stored private key: its file path and password as strings, a full name, a validity
 * window from ValidFrom to ValidTo, and an optional certificate authority id that can be null.
 */
using System;

namespace AltaLia.EReceipt.Models.Bakup
{
    public class PrivateKey
    {
        public int Id { get; set; }
        public int? CertificateAuthorityId { get; set; }
        public string Path { get; set; }
        public string Password { get; set; }
        public string FullName { get; set; }
        public DateTime ValidFrom { get; set; }
        public DateTime ValidTo { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
