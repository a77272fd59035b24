/*
 * Builds, at run time, a PKCS#12 blob with a fresh EC key and a self-signed certificate for the
 * given name and taxpayer code. The blob is protected by the given password, and the signing and
 * registrar tests read it back.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace AltaLia.EReceipt.Tests.Signing
{
    // A PKCS#12 key made at run time: EC P-256, a self-signed signing certificate (digitalSignature,
    // nonRepudiation) holding the EDRPOU code.
    public static class TestKeys
    {
        public static byte[] Pkcs12(string commonName, string edrpou, string password)
        {
            var keyGenerator = new ECKeyPairGenerator();
            keyGenerator.Init(new ECKeyGenerationParameters(SecObjectIdentifiers.SecP256r1, new SecureRandom()));
            var keys = keyGenerator.GenerateKeyPair();

            // Issuer and subject share this name, which makes the certificate self-signed.
            var name = new X509Name($"C=UA,CN={commonName}");
            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(BigInteger.ValueOf(DateTime.UtcNow.Ticks));
            generator.SetIssuerDN(name);
            generator.SetSubjectDN(name);
            // The certificate is valid from a day before now to a year after, so it is already in
            // force when the tests read it.
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddYears(1));
            generator.SetPublicKey(keys.Public);
            generator.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.NonRepudiation));
            // The taxpayer code goes into a non-critical subject directory attribute, as a
            // PrintableString under the fixed OID. SigningTests reads it back as SubjEDRPOUCode.
            generator.AddExtension(X509Extensions.SubjectDirectoryAttributes, false, new SubjectDirectoryAttributes(new List<AttributeX509>
            {
                new AttributeX509(new DerObjectIdentifier("1.2.804.2.1.1.1.11.1.4.2.1"), new DerSet(new DerPrintableString(edrpou)))
            }));
            // The certificate is signed with its own private key, matching the self-signed name
            // above.
            var certificate = generator.Generate(new Asn1SignatureFactory("SHA256withECDSA", keys.Private));

            var store = new Pkcs12StoreBuilder().Build();
            // The store holds one entry under the alias "key": the private key with a chain of
            // just its own certificate.
            store.SetKeyEntry("key", new AsymmetricKeyEntry(keys.Private), new[] { new X509CertificateEntry(certificate) });
            var stream = new MemoryStream();
            // The password encrypts the store, and the same password must be given to read the key
            // back.
            store.Save(stream, password.ToCharArray(), new SecureRandom());
            return stream.ToArray();
        }
    }
}
