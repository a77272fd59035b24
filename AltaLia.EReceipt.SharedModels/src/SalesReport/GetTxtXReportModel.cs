/*
 * Text X report request: optional user and company plus a paper width for the layout.
 */
using System;
using AltaLia.EReceipt.SharedModels.Enums;

namespace AltaLia.EReceipt.SharedModels.SalesReport
{
    public class GetTxtXReportModel
    {
        public Guid? UserId { get; set; }

        public PaperWidth PaperWidth { get; set; }

        public Guid? CompanyId { get; set; }
    }
}
