/*
 * Tells which service a CA server certificate belongs to: CMP, TSP, OCSP or undifferenced.
 */
namespace AltaLia.EuSignCpWrapper.Entities.Enums
{
    public enum SubjectSubType
    {
        CA_SERVER_UNDIFFERENCED = 0,
        CA_SERVER_CMP = 1,
        CA_SERVER_TSP = 2,
        CA_SERVER_OCSP = 3
    }
}
