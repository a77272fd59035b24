using AltaLia.EuSignCpWrapper.Entities.Models;

namespace AltaLia.EReceipt.Utils
{
    public static class PrivateKeyInfoExtensions
    {
        /// <summary>
        /// The owner's EDRPOU code; a private person's key has none and gives the DRFO code.
        /// </summary>
        public static string GetEdrpouCode(this PrivateKeyInfo info)
        {
            return string.IsNullOrWhiteSpace(info.Owner.SubjEDRPOUCode)
                ? info.Owner.SubjDRFOCode
                : info.Owner.SubjEDRPOUCode;
        }

        /// <summary>
        /// The organisation of the key's owner, or the owner's name when the key names none.
        /// </summary>
        public static string GetCompanyName(this PrivateKeyInfo info)
        {
            return string.IsNullOrWhiteSpace(info.Owner.SubjOrg)
                ? info.GetFullName()
                : info.Owner.SubjOrg;
        }

        public static string GetFullName(this PrivateKeyInfo info)
        {
            return string.IsNullOrWhiteSpace(info.Owner.SubjFullName)
                ? info.Owner.SubjCN
                : info.Owner.SubjFullName;
        }
    }
}
