/*
 * Holds an optional user and fiscal number plus a date range that the constructor sets from
 * StartOfMonth of the current time up to now.
 */
using System;
using AltaLia.Prro.Core.Utils;

namespace AltaLia.EReceipt.SharedModels.PRRO
{
    public class RestoreReceipts
    {
        public Guid? UserId { get; set; }

        public long? FiscalNumber { get; set; }

        public DateTime DateStart { get; set; }

        public DateTime DateEnd { get; set; }

        public RestoreReceipts()
        {
            DateEnd = DateTime.Now;
            DateStart = DateTime.Now.StartOfMonth();
        }

    }
}
