/*
 * Checkout status outcomes; ErrorChangingStatus is the default zero value.
 */
namespace AltaLia.EReceipt.SharedModels.LicenseRequestModels.Enums;

public enum CheckOutStatus
{
    ErrorChangingStatus,
    Active,
    UnActive,
    CheckOutAlreadyActive,
    MaximumNumberOfActiveCheckOuts
}
