/*
 * Holds a business unit as JSON text, with a private-key serial number, an id and a creation time.
 */
using System;

namespace AltaLia.EReceipt.Models.Bakup
{
    public class BusinessUnit
    {
        public int Id { get; set; }
        public string PrivateKeySerialNumber { get; set; }
        public string BusinessUnitJson { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
