/*
 * Selects a receipt by fiscal number, optionally within a shift and company, plus the paper width
 * for its visual form.
 */
using System;
using AltaLia.EReceipt.SharedModels.Enums;

namespace AltaLia.EReceipt.SharedModels.SalesReport
{
    public class GetReceiptVisualizationModel
    {
        public string FiscalNumber { get; set; }

        public int? ShiftId { get; set; }

        public PaperWidth PaperWidth { get; set; }

        public Guid? CompanyId { get; set; }
    }
}
