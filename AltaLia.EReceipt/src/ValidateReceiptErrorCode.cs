/*
 * Receipt validation error codes: Unknown is fixed at 0, and the others take consecutive values
 * from 1 in declaration order.
 */
namespace AltaLia.EReceipt
{
    public enum ValidateReceiptErrorCode
    {
        Unknown = 0,
        MissingFiscalNumber,
        ReceiptNotFound,
        ProductQuantityInvalid,
        ProductNotFound,
        InvalidTotalSum,
        InvalidFullPrice,
        InvalidTotalPrice,
        InvalidTotalDiscount,
        InvalidPayment,
        DublicateExcise,
        InvalidTaxRates,
        InvalidUktzedCode
    }
}
