/*
 * Records one shift: the PRRO shift id, initial and finish balances as integers, open time, a
 * close time that stays null until set, its receipts and a PRRO state Guid. Receipts has no
 * initializer, so it is null until a list is assigned.
 */
using System;
using System.Collections.Generic;

namespace AltaLia.EReceipt.Models.Bakup
{
    public class Shift
    {
        public int Id { get; set; }
        public int PrroShiftId { get; set; }
        public int InitialBalance { get; set; }
        public int FinishBalance { get; set; }
        public DateTime OpenedAt { get; set; }
        public DateTime? ClosedAt { get; set; }
        public long PrroFiscalNumber { get; set; }
        public bool IsTestingMode { get; set; }
        public List<Receipt> Receipts { get; set; }
        public Guid PrroStateId { get; set; }
    }
}
