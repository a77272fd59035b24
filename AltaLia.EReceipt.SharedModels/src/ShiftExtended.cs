/*
 * Adds the registrar fiscal number to a shift entity.
 */
using AltaLia.Prro.Dto.Shift;

namespace AltaLia.EReceipt.SharedModels
{
    public class ShiftExtended : ShiftEntity
    {
        public long PrroFiscalNumber { get; set; }
    }
}
