/*
 * Lists license statuses numbered from zero in declaration order, so Invalid is the default.
 */
namespace AltaLia.License.SharedModels
{
    public enum LicenseStatusType
    {
        Invalid,
        Valid,
        Changes,
        Testing,
        WaitingConfirm,
        Verified,
        TrialVerified
    }
}
