/*
 * Input for creating a document from a registrar entry: document type and check subtype, an
 * optional offline session, registrar fiscal number, refund number and shift, plus a user and a
 * company.
 */
using System;
using AltaLia.Prro.Documents.Enums;
using AltaLia.Prro.Documents.Interfaces;

namespace AltaLia.EReceipt.SharedModels.Support
{
    public class CreateSupportReceiptModel
    {
        public IRegistrarEntry RegistrarEntry { get; set; }

        public DocumentType DocumentType { get; set; }

        public CheckDocumentSubType CheckDocumentSubType { get; set; }

        public long? OfflineSessionId { get; set; }

        public string UserId { get; set; }

        public long? FiscalNumberPrro { get; set; }

        public string RefundNumber { get; set; }

        public Guid? ShiftId { get; set; }

        public Guid CompanyId { get; set; }
    }
}
