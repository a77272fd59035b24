/*
 * Classifies a certificate subject's role, with zero for undifferenced.
 */
namespace AltaLia.EuSignCpWrapper.Entities.Enums
{
    public enum SubjectType
    {
        UNDIFFERENCED = 0,
        CA = 1,
        CA_SERVER = 2,
        RA_ADMINISTRATOR = 3,
        END_USER = 4
    }
}
