/*
 * Holds a stored document with its upload flag, owning shift and creation time.
 */
using System;
using AltaLia.Prro.Documents.Interfaces;

namespace AltaLia.EReceipt.SharedModels.Support
{
    public class SupportReceiptModel
    {
        public IRegistrarEntry Document { get; set; }

        public bool Uploaded { get; set; }

        public Guid ShiftId { get; set; }

        public DateTime CreatedAt { get; set; }
    }
}
