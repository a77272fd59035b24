/*
 * Checks the signing library on keys made by TestKeys. A sign-then-verify round trip returns the
 * data along with the signer's name and taxpayer code, a wrong password is refused, and the
 * certificate authority lists load.
 */
using System.Text;
using AltaLia.EuSignCpWrapper;
using AltaLia.EuSignCpWrapper.Entities.Enums;
using AltaLia.EuSignCpWrapper.Entities.Models.Exceptions;
using Xunit;

namespace AltaLia.EReceipt.Tests.Signing
{
    public class SigningTests
    {
        private const string Password = "Пароль-1";

        [Fact]
        public void SignThenVerify_ReturnsDataAndSigner()
        {
            byte[] key = TestKeys.Pkcs12("Тестовий Підписувач", "12345678", Password);
            var library = EuSignCpLibraryFactory.Create();
            // Reading the key loads it into this library instance, so the Sign call below, which
            // takes no key, uses it.
            var keyInfo = library.ReadPrivateKey(key, Password, null);
            byte[] data = Encoding.UTF8.GetBytes("<CHECK>чек</CHECK>");

            var verified = library.Verify(library.Sign(data));

            Assert.Equal("12345678", keyInfo.Certificates[0].SubjEDRPOUCode);
            Assert.Equal(data, verified.Data);
            Assert.Equal("Тестовий Підписувач", verified.SignInfo.SubjCN);
            Assert.Equal("12345678", verified.SignInfo.SubjEDRPOUCode);
        }

        [Fact]
        public void ReadPrivateKey_WrongPassword_IsRefused()
        {
            byte[] key = TestKeys.Pkcs12("Тестовий Підписувач", "12345678", Password);

            var error = Assert.Throws<SignLibraryException>(() => EuSignCpLibraryFactory.Create().ReadPrivateKey(key, "невірний", null));

            // The refusal carries the library's numeric error code, compared as int with
            // EU_ERROR_BAD_PRIVATE_KEY.
            Assert.Equal((int)ErrorCode.EU_ERROR_BAD_PRIVATE_KEY, error.ErrorCode);
        }

        [Fact]
        public void CaList_Loads()
        {
            // CAInformation.Instance is read without any setup, and the test needs only its lists
            // to be non-empty.
            var cas = CAInformation.Instance.Cas;

            Assert.NotEmpty(cas);
            Assert.NotEmpty(cas[0].IssuerCNs);
            Assert.NotEmpty(CAInformation.Instance.VerifyCertificates);
        }
    }
}
