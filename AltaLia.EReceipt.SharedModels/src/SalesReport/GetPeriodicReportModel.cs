/*
 * Periodic report request: a start and end date, optionally narrowed to a user or registrar.
 */
using System;
namespace AltaLia.EReceipt.SharedModels.SalesReport
{
    public class GetPeriodicReportModel
    {
        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public Guid? UserId { get; set; }

        public long? RegistrarFiscalNumber { get; set; }
    }
}
