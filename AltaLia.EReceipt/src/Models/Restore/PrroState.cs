/*
 * Holds a PRRO state as JSON text, with the PRRO fiscal number, an id and a creation time.
 */
using System;

namespace AltaLia.EReceipt.Models.Restore
{
    public class PrroState
    {
        public int Id { get; set; }
        public long PrroFiscalNumber { get; set; }
        public string JsonPrroState { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
