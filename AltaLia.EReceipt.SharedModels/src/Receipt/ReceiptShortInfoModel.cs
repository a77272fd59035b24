/*
 * Holds a summary of one receipt: order tax number, registrar fiscal number, date, total, cashier,
 * organisation name, and numeric document type and subtype.
 */
using System;

namespace AltaLia.EReceipt.SharedModels.Receipt
{
    public class ReceiptShortInfoModel
    {
        public string OrderTaxNum { get; set; }

        public long PRROFiscalNumber { get; set; }

        public DateTime OrderDate { get; set; }

        public decimal TotalSum { get; set; }

        public string Cashier { get; set; }

        public string OrgName { get; set; }

        public int DocType { get; set; }

        public int DocSubType { get; set; }
    }
}
