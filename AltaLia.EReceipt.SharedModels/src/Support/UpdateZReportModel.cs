/*
 * Names a shift and a company, the latter held as a string.
 */
using System;
namespace AltaLia.EReceipt.SharedModels.Support
{
    public class UpdateZReportModel
    {
        public Guid ShiftId { get; set; }

        public string CompanyId { get; set; }
    }
}
