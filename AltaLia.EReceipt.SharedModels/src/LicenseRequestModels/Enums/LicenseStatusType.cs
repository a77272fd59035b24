/*
 * License states; Invalid is first, so it is the default value.
 */
namespace AltaLia.EReceipt.SharedModels.LicenseRequestModels.Enums;

public enum LicenseStatusType
{
    Invalid,
    Valid,
    ChangedHardwareId,
    Testing,
    WaitingConfirm,
    New
}
