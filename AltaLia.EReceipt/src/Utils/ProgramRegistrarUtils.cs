using System.IO;
using AltaLia.EReceipt.SharedModels.Certificates.Create;
using AltaLia.Prro.Core.Exceptions;
using AltaLia.Prro.Core.Services;
using AltaLia.Prro.Dto.Enums;
using AltaLia.Prro.Dto.PrivateKey;

namespace AltaLia.EReceipt.Utils
{
    public static class ProgramRegistrarUtils
    {
        /// <summary>
        /// Signs the registrar in with an uploaded key; the key bytes are given to it as a file
        /// that is removed once the key is read.
        /// </summary>
        public static bool ProgramRegistrarLogin(InternalCertificateCreateModel key, IProgramRegistrar registrar)
        {
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(path, key.PrivatePart);
                return registrar.Login(path, key.Password, key.CmpIndex);
            }
            finally
            {
                File.Delete(path);
            }
        }

        public static bool ProgramRegistrarLogin(PrivateKeyEntity key, IProgramRegistrar registrar)
        {
            return registrar.Login(key.Path, key.PasswordHash, key.CertificateAuthorityId);
        }

        public static void ValidateShiftOpened(IProgramRegistrar registrar)
        {
            if (registrar.GetCurrentState()?.CurrentShiftState != ShiftState.Opened)
                throw new ShiftStateException("Зміну не відкрито");
        }
    }
}
