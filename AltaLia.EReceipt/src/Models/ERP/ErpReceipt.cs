/*
 * Carries a receipt for ERP exchange: fiscal numbers, shift id, entity type, XML, total and a
 * canceled flag.
 */
using AltaLia.Prro.Dto.Enums;
using System;

namespace AltaLia.EReceipt.Models.ERP
{
    public class ErpReceipt
    {
        public string FiscalNumber { get; set; }
        public long PrroFiscalNumber { get; set; }
        public long ShiftId { get; set; }
        /// <summary>
        /// Defaults to construction time in Unix milliseconds; DateTimeOffset takes the local
        /// offset of DateTime.Now, so the count is measured from the UTC epoch.
        /// </summary>
        public long CreatedAt { get; set; } = new DateTimeOffset(DateTime.Now).ToUnixTimeMilliseconds();
        public XmlEntityType EntityType { get; set; }
        public string Xml { get; set; }
        public decimal TotalSum { get; set; }
        public bool IsCanceled { get; set; }
    }
}
