// Stand-in for the native signing library binding `EUSignCP.ios.IEUSignCP`, which cannot be had here.
// It has only the members EUSignCP.Common.Ios.EuSignCpLibrary (002) calls, and does their work with BouncyCastle:
// - keys are read from PKCS#12 files (.pfx/.p12) with their password; the key's certificate comes from the file,
//   else from the certificates this library was given (SaveCertificates) or the file store folder;
// - signatures are CMS SignedData with SHA-256 and the key's own algorithm (RSA or ECDSA), attached or detached;
// - envelopes are CMS EnvelopedData (AES-256): ECDH key agreement with the sender's key for EC recipients
//   (so the receiver learns the sender's public key), key transport for RSA recipients.
// It works offline: the OCSP, TSP, LDAP, CMP and proxy settings are taken and never used, nothing goes to the network.
// Certificates "downloaded by CMP" come from the PKCS#12 itself (GetKeyInfoBinary puts them in the key info).
// There are no key media (tokens, smart cards) on this machine, and PDF, XAdES and ASiC containers are not read.
// Error codes are the numbers of 009's ErrorCode.
//
// Byte layouts of the tax-document containers (text parts in UTF-8):
//   crypto block (AppendCryptoHeader / ParseCryptoHeader):
//     "CRYPT <caType> <SIGNED|ENCRYPTED|STAMPED|CERTCRYPT> <payload length>\n" then the payload;
//     headerSize is the byte length of that first line.
//   transport (AppendTransportHeader / ParseTransportHeader):
//     "TRANSPORT <caType>\n", then lines "FILENAME=<name>\n", "EMAIL=<e-mail>\n", "CERT=<base64 DER>\n",
//     and in a server's reply "RECEIPT=<receipt number>\n"; then an empty line "\n", then the crypto blocks.
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using AltaLia.EuSignCpWrapper.Entities.Enums;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Security.Certificates;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using Org.BouncyCastle.X509.Store;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace EUSignCP.ios
{
	public static class IEUSignCP
	{
		public const int EU_ERROR_NONE = 0;

		private const string EdrpouOid = "1.2.804.2.1.1.1.11.1.4.2.1";
		private const string DrfoOid = "1.2.804.2.1.1.1.11.1.4.1.1";
		private static readonly string[] KeyUsageNames = { "digitalSignature", "nonRepudiation", "keyEncipherment", "dataEncipherment", "keyAgreement", "keyCertSign", "cRLSign", "encipherOnly", "decipherOnly" };

		private static bool _initialized, _offline, _throwExceptions;
		private static string _fileStorePath = string.Empty;
		private static readonly List<X509Certificate> Store = new List<X509Certificate>();

		private class KeyContext
		{
			public AsymmetricKeyParameter Key;
			public X509Certificate Certificate;
		}

		#region Library and settings

		public static void SetThrowExceptions(bool throwExceptions, EU_LANG lang) => _throwExceptions = throwExceptions;

		public static bool IsInitialized() => _initialized;

		// No dialogs are ever shown by this stand-in.
		public static void SetUIMode(bool mode) { }

		public static int Initialize()
		{
			_initialized = true;
			return EU_ERROR_NONE;
		}

#pragma warning disable CS0465 // the name 002 calls
		public static void Finalize()
#pragma warning restore CS0465
		{
			_initialized = false;
			lock (Store) Store.Clear();
		}

		public static int SetModeSettings(bool offline)
		{
			_offline = offline;
			return EU_ERROR_NONE;
		}

		public static int GetModeSettings(out bool offline)
		{
			offline = _offline;
			return EU_ERROR_NONE;
		}

		/// <summary>
		/// Only the path is kept. checkCRLs and the other CRL, refresh and expiry flags are
		/// ignored, so no certificate is ever checked against a revocation list here.
		/// saveLoadedCerts also has no effect: AddToStore keeps certificates in memory only and
		/// never writes them into the folder.
		/// </summary>
		public static int SetFileStoreSettings(string path, bool checkCRLs, bool autoRefresh, bool ownCRLsOnly, bool fullAndDeltaCRLs, bool autoDownloadCRLs, bool saveLoadedCerts, int expireTime)
		{
			_fileStorePath = path ?? string.Empty;
			return EU_ERROR_NONE;
		}

		// Network services: their settings are taken and not used, as this stand-in works offline.
		public static int SetRuntimeParameter(string name, int value) => EU_ERROR_NONE;
		public static int SetProxySettings(bool useProxy, bool anonymous, string address, string port, string user, string password, bool savePassword) => EU_ERROR_NONE;
		public static int SetOCSPSettings(bool useOCSP, bool beforeStore, string address, string port) => EU_ERROR_NONE;
		public static int SetOCSPAccessInfoModeSettings(bool enabled) => EU_ERROR_NONE;
		public static int SetOCSPAccessInfoSettings(string issuerCN, string address, string port) => EU_ERROR_NONE;
		public static int SetTSPSettings(bool getStamps, string address, string port) => EU_ERROR_NONE;
		public static int SetLDAPSettings(bool useLDAP, string address, string port, bool anonymous, string user, string password) => EU_ERROR_NONE;
		public static int SetCMPSettings(bool useCMP, string address, string port, string commonName) => EU_ERROR_NONE;

		public static int SaveCertificates(byte[] certificates)
		{
			List<X509Certificate> read = ReadCertificates(certificates);
			if (read == null)
			{
				return Error(ErrorCode.EU_ERROR_BAD_PARAMETER);
			}

			AddToStore(read);
			return EU_ERROR_NONE;
		}

		/// <summary>
		/// Only ten codes have a text here. Any other code gets the generic unknown-error message
		/// instead of the library's own text for that code.
		/// </summary>
		public static string GetErrorMessage(int error)
		{
			switch ((ErrorCode)error)
			{
				case ErrorCode.EU_ERROR_NONE: return "Помилки немає";
				case ErrorCode.EU_ERROR_BAD_PARAMETER: return "Невірний параметр";
				case ErrorCode.EU_WARNING_END_OF_ENUM: return "Перелік завершено";
				case ErrorCode.EU_ERROR_KEY_MEDIAS_FAILED: return "Носії ключової інформації недоступні";
				case ErrorCode.EU_ERROR_BAD_PRIVATE_KEY: return "Невірний особистий ключ або пароль";
				case ErrorCode.EU_ERROR_PKI_FORMATS_FAILED: return "Невірний формат даних";
				case ErrorCode.EU_ERROR_BAD_SIGNATURE: return "Підпис не вірний";
				case ErrorCode.EU_ERROR_NOT_RECEIVER: return "Дані зашифровано не для цього отримувача";
				case ErrorCode.EU_ERROR_CERT_NOT_FOUND: return "Сертифікат не знайдено";
				case ErrorCode.EU_ERROR_INVALID_CERT_TIME: return "Строк дії сертифіката не настав або закінчився";
				default: return "Невідома помилка";
			}
		}

		#endregion

		#region Contexts and keys

		public static int CtxCreate(out IntPtr context)
		{
			context = GCHandle.ToIntPtr(GCHandle.Alloc(new object()));
			return EU_ERROR_NONE;
		}

		public static void CtxFree(IntPtr context)
		{
			if (context != IntPtr.Zero)
			{
				GCHandle.FromIntPtr(context).Free();
			}
		}

		// Key media (tokens, smart cards): there are none on this machine.
		public static int EnumKeyMediaTypes(int typeIndex, out string typeDescription)
		{
			typeDescription = null;
			return Error(ErrorCode.EU_WARNING_END_OF_ENUM);
		}

		public static int EnumKeyMediaDevices(int typeIndex, int deviceIndex, out string deviceDescription)
		{
			deviceDescription = null;
			return Error(ErrorCode.EU_WARNING_END_OF_ENUM);
		}

		public static int GetKeyInfo(EU_KEY_MEDIA keyMedia, out byte[] keyInfo)
		{
			keyInfo = null;
			return Error(ErrorCode.EU_ERROR_KEY_MEDIAS_FAILED);
		}

		public static int CtxReadPrivateKey(IntPtr context, EU_KEY_MEDIA keyMedia, out EU_CERT_OWNER_INFO ownerInfo, out IntPtr pkContext)
		{
			ownerInfo = new EU_CERT_OWNER_INFO();
			pkContext = IntPtr.Zero;
			return Error(ErrorCode.EU_ERROR_KEY_MEDIAS_FAILED);
		}

		public static int CtxReadPrivateKeyBinary(IntPtr context, byte[] key, string password, out IntPtr pkContext, out EU_CERT_OWNER_INFO ownerInfo)
		{
			pkContext = IntPtr.Zero;
			ownerInfo = new EU_CERT_OWNER_INFO();
			ErrorCode error = ReadPkcs12(key, password, out AsymmetricKeyParameter privateKey, out List<X509Certificate> chain);
			if (context == IntPtr.Zero || error != ErrorCode.EU_ERROR_NONE)
			{
				return Error(context == IntPtr.Zero ? ErrorCode.EU_ERROR_BAD_PARAMETER : error);
			}

			X509Certificate certificate = chain.FirstOrDefault() ?? FindCertificate(c => IsKeyOf(c, privateKey));
			if (certificate == null)
			{
				return Error(ErrorCode.EU_ERROR_CERT_NOT_FOUND);
			}

			pkContext = GCHandle.ToIntPtr(GCHandle.Alloc(new KeyContext { Key = privateKey, Certificate = certificate }));
			ownerInfo = Fill(new EU_CERT_OWNER_INFO(), certificate);
			return EU_ERROR_NONE;
		}

		// The key info carries the PKCS#12's own certificates (as a certificates-only CMS), so
		// GetCertificatesByKeyInfo gives them back without asking a CMP server.
		public static int GetKeyInfoBinary(byte[] key, string password, out byte[] keyInfo)
		{
			ErrorCode error = ReadPkcs12(key, password, out _, out List<X509Certificate> chain);
			keyInfo = error == ErrorCode.EU_ERROR_NONE ? CertificatesOnly(chain) : null;
			return Error(error);
		}

		public static int GetCertificatesByKeyInfo(byte[] keyInfo, string[] cmpServers, string[] cmpPorts, out byte[] certificates)
		{
			List<X509Certificate> read = ReadCertificates(keyInfo);
			certificates = read == null ? null : read.Count == 0 ? new byte[0] : CertificatesOnly(read);
			return Error(read == null ? ErrorCode.EU_ERROR_BAD_PARAMETER : ErrorCode.EU_ERROR_NONE);
		}

		// A key holds one certificate, used both to sign and to encrypt.
		public static int CtxEnumOwnCertificates(IntPtr pkContext, int index, out EU_CERT_INFO_EX info, out byte[] certificate)
		{
			info = new EU_CERT_INFO_EX();
			certificate = null;
			KeyContext key = Key(pkContext);
			if (key == null || index > 0)
			{
				return Error(key == null ? ErrorCode.EU_ERROR_BAD_PARAMETER : ErrorCode.EU_WARNING_END_OF_ENUM);
			}

			certificate = key.Certificate.GetEncoded();
			info = ToCertificateInfo(key.Certificate);
			return EU_ERROR_NONE;
		}

		/// <summary>
		/// certKeyType and keyUsage are ignored. The key's single certificate comes back whatever
		/// key type or usage is asked for, whereas the real library chooses among the key's own
		/// certificates by these values.
		/// </summary>
		public static int CtxGetOwnCertificate(IntPtr pkContext, int certKeyType, int keyUsage, out EU_CERT_INFO_EX info, out byte[] certificate)
			=> CtxEnumOwnCertificates(pkContext, 0, out info, out certificate);

		#endregion

		#region Sign and verify

		// signAlgo is not used: SHA-256 with the key's own algorithm.
		public static int CtxSignData(IntPtr pkContext, int signAlgo, byte[] data, bool external, bool appendCert, out byte[] sign)
		{
			KeyContext key = Key(pkContext);
			sign = key == null || data == null ? null : SignCms(key, data, !external, appendCert);
			return Error(sign == null ? ErrorCode.EU_ERROR_BAD_PARAMETER : ErrorCode.EU_ERROR_NONE);
		}

		public static int GetSignsCount(byte[] sign, out int count)
		{
			CmsSignedData signedData = ReadSigned(sign);
			count = signedData == null ? 0 : signedData.GetSignerInfos().Count;
			return Error(signedData == null ? ErrorCode.EU_ERROR_PKI_FORMATS_FAILED : ErrorCode.EU_ERROR_NONE);
		}

		public static int VerifyDataInternal(byte[] sign, out byte[] data, out EU_SIGN_INFO info)
		{
			data = null;
			info = new EU_SIGN_INFO();
			CmsSignedData signedData = ReadSigned(sign);
			SignerInformation signer = signedData?.GetSignerInfos().GetSigners().Cast<SignerInformation>().FirstOrDefault();
			if (signer == null)
			{
				return Error(ErrorCode.EU_ERROR_PKI_FORMATS_FAILED);
			}

			// A detached signature has no data inside.
			if (signedData.SignedContent == null)
			{
				return Error(ErrorCode.EU_ERROR_BAD_PARAMETER);
			}

			X509Certificate certificate = signedData.GetCertificates("Collection").GetMatches(signer.SignerID).Cast<X509Certificate>().FirstOrDefault()
				?? FindCertificate(c => signer.SignerID.Match(c));
			if (certificate == null)
			{
				return Error(ErrorCode.EU_ERROR_CERT_NOT_FOUND);
			}

			// Check tests only the signature and the certificate's dates. The chain up to a CA,
			// revocation and time stamps are never examined, and EU_SIGN_INFO.timeStamp stays
			// false. So any certificate found in the message, in the remembered list or in the
			// store folder is accepted as the signer when its key verifies.
			ErrorCode error = Check(signer, certificate);
			if (error != ErrorCode.EU_ERROR_NONE)
			{
				return Error(error);
			}

			AddToStore(new[] { certificate });
			var content = new MemoryStream();
			signedData.SignedContent.Write(content);
			data = content.ToArray();
			info = Fill(new EU_SIGN_INFO(), certificate);
			Org.BouncyCastle.Asn1.Cms.Attribute signingTime = signer.SignedAttributes?[CmsAttributes.SigningTime];
			if (signingTime != null)
			{
				info.timeAvail = true;
				info.time = new SYSTEMTIME(Org.BouncyCastle.Asn1.Cms.Time.GetInstance(signingTime.AttrValues[0]).Date.ToLocalTime());
			}

			return EU_ERROR_NONE;
		}

		// A raw signature names no signer: the certificates this library knows are tried in turn.
		public static int RawVerifyData(byte[] sign, byte[] data, out EU_SIGN_INFO info)
		{
			info = new EU_SIGN_INFO();
			X509Certificate certificate = sign == null || data == null ? null : FindCertificate(c => IsRawSignatureOf(c, sign, data));
			if (certificate == null)
			{
				return Error(ErrorCode.EU_ERROR_BAD_SIGNATURE);
			}

			info = Fill(new EU_SIGN_INFO(), certificate);
			return EU_ERROR_NONE;
		}

		// PDF, XAdES and ASiC containers are not read by this stand-in: each answers "not this format".
		public static int PDFGetSignsCount(byte[] sign, out int count)
		{
			count = 0;
			return Error(ErrorCode.EU_ERROR_PKI_FORMATS_FAILED);
		}

		public static int XAdESGetSignsCount(byte[] sign, out int count)
		{
			count = 0;
			return Error(ErrorCode.EU_ERROR_PKI_FORMATS_FAILED);
		}

		public static int ASiCGetASiCType(byte[] sign, out EU_ASIC_TYPE type)
		{
			type = EU_ASIC_TYPE.UNKNOWN;
			return Error(ErrorCode.EU_ERROR_PKI_FORMATS_FAILED);
		}

		public static int PDFVerifyData(int signIndex, byte[] signedPdf, out EU_SIGN_INFO info)
		{
			info = new EU_SIGN_INFO();
			return Error(ErrorCode.EU_ERROR_PKI_FORMATS_FAILED);
		}

		#endregion

		#region Envelopes and tax-document containers

		// Recipients are named by issuer and serial (recipientAppendType is not used).
		public static int CtxEnvelopData(IntPtr pkContext, byte[][] recipientCerts, int recipientAppendType, bool signData, bool appendCert, byte[] data, out byte[] envelopedData)
		{
			envelopedData = null;
			KeyContext key = Key(pkContext);
			if (key == null || recipientCerts == null || data == null)
			{
				return Error(ErrorCode.EU_ERROR_BAD_PARAMETER);
			}

			try
			{
				var generator = new CmsEnvelopedDataGenerator();
				foreach (X509Certificate recipient in recipientCerts.Select(c => new X509CertificateParser().ReadCertificate(c)))
				{
					if (recipient.GetPublicKey() is RsaKeyParameters)
					{
						generator.AddKeyTransRecipient(recipient);
					}
					else
					{
						generator.AddKeyAgreementRecipient(CmsEnvelopedGenerator.ECDHSha1Kdf, key.Key, key.Certificate.GetPublicKey(), recipient, CmsEnvelopedGenerator.Aes256Wrap);
					}
				}

				byte[] content = signData ? SignCms(key, data, true, appendCert) : data;
				envelopedData = generator.Generate(new CmsProcessableByteArray(content), CmsEnvelopedGenerator.Aes256Cbc).GetEncoded();
				return EU_ERROR_NONE;
			}
			catch (Exception)
			{
				return Error(ErrorCode.EU_ERROR_BAD_PARAMETER);
			}
		}

		// Without senderCert the sender is looked up by the public key the envelope carries.
		public static int CtxDevelopData(IntPtr pkContext, byte[] envelopedData, byte[] senderCert, out byte[] data, out EU_SENDER_INFO senderInfo)
		{
			data = null;
			senderInfo = new EU_SENDER_INFO();
			KeyContext key = Key(pkContext);
			CmsEnvelopedData envelope;
			try
			{
				envelope = new CmsEnvelopedData(envelopedData);
			}
			catch (Exception)
			{
				return Error(key == null ? ErrorCode.EU_ERROR_BAD_PARAMETER : ErrorCode.EU_ERROR_PKI_FORMATS_FAILED);
			}

			RecipientInformation recipient = key == null ? null : envelope.GetRecipientInfos().GetRecipients().Cast<RecipientInformation>()
				.FirstOrDefault(r => r.RecipientID.Match(key.Certificate));
			if (recipient == null)
			{
				return Error(key == null ? ErrorCode.EU_ERROR_BAD_PARAMETER : ErrorCode.EU_ERROR_NOT_RECEIVER);
			}

			try
			{
				data = recipient.GetContent(key.Key);
			}
			catch (Exception)
			{
				return Error(ErrorCode.EU_ERROR_PKI_FORMATS_FAILED);
			}

			byte[] originatorKey = EnvelopedData.GetInstance(envelope.ContentInfo.Content).RecipientInfos.ToArray()
				.Select(r => RecipientInfo.GetInstance(r).Info).OfType<KeyAgreeRecipientInfo>()
				.Select(r => r.Originator.OriginatorKey?.PublicKey.GetBytes()).FirstOrDefault(k => k != null);
			X509Certificate sender = senderCert != null
				? new X509CertificateParser().ReadCertificate(senderCert)
				: originatorKey == null ? null : FindCertificate(c => c.CertificateStructure.SubjectPublicKeyInfo.PublicKeyData.GetBytes().SequenceEqual(originatorKey));
			if (sender != null)
			{
				senderInfo = Fill(new EU_SENDER_INFO(), sender);
			}

			return EU_ERROR_NONE;
		}

		public static int AppendCryptoHeader(string caType, EU_HEADER_PART_TYPE headerType, byte[] data, out byte[] result)
		{
			result = data == null ? null : Encoding.UTF8.GetBytes($"CRYPT {caType} {headerType} {data.Length}\n").Concat(data).ToArray();
			return Error(data == null ? ErrorCode.EU_ERROR_BAD_PARAMETER : ErrorCode.EU_ERROR_NONE);
		}

		public static int ParseCryptoHeader(byte[] data, out EU_CRYPTO_HEADER header)
		{
			header = new EU_CRYPTO_HEADER();
			int end = data == null ? -1 : Array.IndexOf(data, (byte)'\n', 0, Math.Min(data.Length, 256));
			string[] line = end < 0 ? new string[0] : Encoding.UTF8.GetString(data, 0, end).Split(' ');
			if (line.Length != 4 || line[0] != "CRYPT" || !Enum.TryParse(line[2], out EU_HEADER_PART_TYPE type) || !Enum.IsDefined(type)
				|| !int.TryParse(line[3], out int length) || length < 0 || length > data.Length - end - 1)
			{
				return Error(ErrorCode.EU_ERROR_BAD_PARAMETER);
			}

			header.headerType = type;
			header.headerSize = end + 1;
			header.cryptoData = data.Skip(end + 1).Take(length).ToArray();
			return EU_ERROR_NONE;
		}

		public static int AppendTransportHeader(string caType, string fileName, string clientEMail, byte[] clientCert, byte[] cryptoData, out byte[] result)
		{
			string header = $"TRANSPORT {caType}\nFILENAME={fileName}\nEMAIL={clientEMail}\nCERT={Convert.ToBase64String(clientCert ?? new byte[0])}\n\n";
			result = Encoding.UTF8.GetBytes(header).Concat(cryptoData ?? new byte[0]).ToArray();
			return EU_ERROR_NONE;
		}

		public static int ParseTransportHeader(byte[] data, out EU_TRANSPORT_HEADER header)
		{
			header = new EU_TRANSPORT_HEADER();
			byte[] start = Encoding.UTF8.GetBytes("TRANSPORT ");
			if (data == null || !data.Take(start.Length).SequenceEqual(start))
			{
				return Error(ErrorCode.EU_ERROR_PKI_FORMATS_FAILED);
			}

			int position = 0;
			string line = null;
			while (line != string.Empty)
			{
				int end = Array.IndexOf(data, (byte)'\n', position);
				if (end < 0)
				{
					return Error(ErrorCode.EU_ERROR_PKI_FORMATS_FAILED);
				}

				line = Encoding.UTF8.GetString(data, position, end - position);
				position = end + 1;
				if (line.StartsWith("RECEIPT=") && !int.TryParse(line.Substring(8), out header.receiptNumber))
				{
					return Error(ErrorCode.EU_ERROR_PKI_FORMATS_FAILED);
				}
			}

			header.cryptoData = position < data.Length ? data.Skip(position).ToArray() : null;
			return EU_ERROR_NONE;
		}

		#endregion

		#region Helpers

		private static int Error(ErrorCode error)
		{
			if (_throwExceptions && error != ErrorCode.EU_ERROR_NONE)
			{
				throw new EUSignCPException((int)error);
			}

			return (int)error;
		}

		private static KeyContext Key(IntPtr pkContext)
			=> pkContext == IntPtr.Zero ? null : GCHandle.FromIntPtr(pkContext).Target as KeyContext;

		// Not a PKCS#12 file, or a wrong password: both are a bad private key.
		private static ErrorCode ReadPkcs12(byte[] key, string password, out AsymmetricKeyParameter privateKey, out List<X509Certificate> chain)
		{
			privateKey = null;
			chain = new List<X509Certificate>();
			try
			{
				var store = new Pkcs12Store(new MemoryStream(key), (password ?? string.Empty).ToCharArray());
				string alias = store.Aliases.Cast<string>().FirstOrDefault(store.IsKeyEntry);
				if (alias == null)
				{
					return ErrorCode.EU_ERROR_BAD_PRIVATE_KEY;
				}

				privateKey = store.GetKey(alias).Key;
				chain = (store.GetCertificateChain(alias) ?? new X509CertificateEntry[0]).Select(e => e.Certificate).ToList();
				return ErrorCode.EU_ERROR_NONE;
			}
			catch (Exception)
			{
				return ErrorCode.EU_ERROR_BAD_PRIVATE_KEY;
			}
		}

		private static List<X509Certificate> ReadCertificates(byte[] data)
		{
			try
			{
				return new X509CertificateParser().ReadCertificates(data).Cast<X509Certificate>().ToList();
			}
			catch (Exception)
			{
				return null;
			}
		}

		private static byte[] CertificatesOnly(IEnumerable<X509Certificate> certificates)
		{
			var generator = new CmsSignedDataGenerator();
			generator.AddCertificates(X509StoreFactory.Create("Certificate/Collection", new X509CollectionStoreParameters(certificates.ToList())));
			return generator.Generate(new CmsProcessableByteArray(new byte[0]), false).GetEncoded();
		}

		private static void AddToStore(IEnumerable<X509Certificate> certificates)
		{
			lock (Store)
			{
				Store.AddRange(certificates.Where(c => !Store.Contains(c)).ToList());
			}
		}

		// Looks in the certificates given to the library, then in the file store folder.
		private static X509Certificate FindCertificate(Func<X509Certificate, bool> match)
		{
			List<X509Certificate> known;
			lock (Store)
			{
				known = Store.ToList();
			}

			if (Directory.Exists(_fileStorePath))
			{
				known.AddRange(Directory.GetFiles(_fileStorePath).SelectMany(f => ReadCertificates(File.ReadAllBytes(f)) ?? new List<X509Certificate>()));
			}

			return known.FirstOrDefault(match);
		}

		private static bool IsKeyOf(X509Certificate certificate, AsymmetricKeyParameter privateKey)
		{
			switch (certificate.GetPublicKey())
			{
				case RsaKeyParameters rsa:
					return privateKey is RsaKeyParameters key && key.Modulus.Equals(rsa.Modulus);
				case ECPublicKeyParameters ec:
					return privateKey is ECPrivateKeyParameters ecKey && ec.Parameters.G.Multiply(ecKey.D).Normalize().Equals(ec.Q);
				default:
					return false;
			}
		}

		private static bool IsRawSignatureOf(X509Certificate certificate, byte[] sign, byte[] data)
		{
			try
			{
				ISigner signer = SignerUtilities.GetSigner(certificate.GetPublicKey() is RsaKeyParameters ? "SHA256withRSA" : "SHA256withECDSA");
				signer.Init(false, certificate.GetPublicKey());
				signer.BlockUpdate(data, 0, data.Length);
				return signer.VerifySignature(sign);
			}
			catch (Exception)
			{
				return false;
			}
		}

		private static byte[] SignCms(KeyContext key, byte[] data, bool attached, bool appendCert)
		{
			var generator = new CmsSignedDataGenerator();
			generator.AddSigner(key.Key, key.Certificate, CmsSignedGenerator.DigestSha256);
			if (appendCert)
			{
				generator.AddCertificates(X509StoreFactory.Create("Certificate/Collection", new X509CollectionStoreParameters(new[] { key.Certificate })));
			}

			return generator.Generate(new CmsProcessableByteArray(data), attached).GetEncoded();
		}

		private static CmsSignedData ReadSigned(byte[] sign)
		{
			try
			{
				return new CmsSignedData(sign);
			}
			catch (Exception)
			{
				return null;
			}
		}

		// The certificate's validity at the signing time is checked too.
		private static ErrorCode Check(SignerInformation signer, X509Certificate certificate)
		{
			try
			{
				return signer.Verify(certificate) ? ErrorCode.EU_ERROR_NONE : ErrorCode.EU_ERROR_BAD_SIGNATURE;
			}
			catch (CertificateException)
			{
				return ErrorCode.EU_ERROR_INVALID_CERT_TIME;
			}
			catch (Exception)
			{
				return ErrorCode.EU_ERROR_BAD_SIGNATURE;
			}
		}

		private static T Fill<T>(T info, X509Certificate certificate) where T : EU_CERT_OWNER_INFO
		{
			X509Name subject = certificate.SubjectDN;
			info.filled = true;
			info.issuer = certificate.IssuerDN.ToString();
			info.issuerCN = Value(certificate.IssuerDN, X509Name.CN);
			info.serial = certificate.SerialNumber.ToString(16).ToUpperInvariant();
			info.subject = subject.ToString();
			info.subjCN = info.subjFullName = Value(subject, X509Name.CN);
			info.subjOrg = Value(subject, X509Name.O);
			info.subjOrgUnit = Value(subject, X509Name.OU);
			info.subjTitle = Value(subject, X509Name.T);
			info.subjState = Value(subject, X509Name.ST);
			info.subjLocality = Value(subject, X509Name.L);
			info.subjAddress = Value(subject, X509Name.Street);
			info.subjPhone = Value(subject, X509Name.TelephoneNumber);
			info.subjEMail = Value(subject, X509Name.EmailAddress);
			info.subjEDRPOUCode = Code(certificate, EdrpouOid, new DerObjectIdentifier("2.5.4.97"), "NTRUA-");
			info.subjDRFOCode = Code(certificate, DrfoOid, X509Name.SerialNumber, "TINUA-");
			return info;
		}

		private static EU_CERT_INFO_EX ToCertificateInfo(X509Certificate certificate)
		{
			EU_CERT_INFO_EX info = Fill(new EU_CERT_INFO_EX(), certificate);
			bool[] keyUsage = certificate.GetKeyUsage() ?? new bool[0];
			AsymmetricKeyParameter publicKey = certificate.GetPublicKey();
			info.version = certificate.Version;
			// The private key's usage period is copied from the certificate's own validity dates
			// and privKeyTimesExists stays false. No private-key-period extension is read, so
			// callers cannot tell these times from the certificate's.
			info.certBeginTime = info.privKeyBeginTime = new SYSTEMTIME(certificate.NotBefore.ToLocalTime());
			info.certEndTime = info.privKeyEndTime = new SYSTEMTIME(certificate.NotAfter.ToLocalTime());
			info.publicKeyBits = publicKey is RsaKeyParameters rsa ? rsa.Modulus.BitLength : ((ECPublicKeyParameters)publicKey).Parameters.Curve.FieldSize;
			// keyUsageType: bit i set for KeyUsageNames[i] (digitalSignature = 1, ..., keyAgreement = 16).
			info.keyUsage = string.Join(", ", KeyUsageNames.Where((name, i) => i < keyUsage.Length && keyUsage[i]));
			info.keyUsageType = Enumerable.Range(0, keyUsage.Length).Where(i => keyUsage[i]).Sum(i => 1 << i);
			info.subjCA = certificate.GetBasicConstraints() >= 0;
			info.subjectType = info.subjCA ? SubjectType.CA : SubjectType.END_USER;
			info.subjCountry = Value(certificate.SubjectDN, X509Name.C);
			info.fingerprint = Convert.ToHexString(SHA1.HashData(certificate.GetEncoded()));
			// The key's id: the certificate's subject key identifier, else made from the public key (RFC 5280, 4.2.1.2).
			Asn1OctetString keyId = certificate.GetExtensionValue(X509Extensions.SubjectKeyIdentifier);
			info.publicKeyID = Convert.ToHexString((keyId != null ? SubjectKeyIdentifier.GetInstance(X509ExtensionUtilities.FromExtensionValue(keyId))
				: new Org.BouncyCastle.X509.Extension.SubjectKeyIdentifierStructure(publicKey)).GetKeyIdentifier());
			return info;
		}

		private static string Value(X509Name name, DerObjectIdentifier oid)
			=> name.GetValueList(oid).Cast<string>().FirstOrDefault();

		// EDRPOU and DRFO codes: in the subject directory attributes under their Ukrainian OIDs, or in the
		// subject as organizationIdentifier "NTRUA-<code>" / serialNumber "TINUA-<code>".
		private static string Code(X509Certificate certificate, string attributeOid, DerObjectIdentifier nameOid, string prefix)
		{
			Asn1OctetString extension = certificate.GetExtensionValue(X509Extensions.SubjectDirectoryAttributes);
			IEnumerable<AttributeX509> attributes = extension == null ? new AttributeX509[0]
				: SubjectDirectoryAttributes.GetInstance(X509ExtensionUtilities.FromExtensionValue(extension)).Attributes.Cast<AttributeX509>();
			AttributeX509 attribute = attributes.FirstOrDefault(a => a.AttrType.Id == attributeOid);
			if (attribute != null)
			{
				return ((IAsn1String)attribute.AttrValues[0]).GetString();
			}

			string value = Value(certificate.SubjectDN, nameOid);
			return value != null && value.StartsWith(prefix) ? value.Substring(prefix.Length) : null;
		}

		#endregion

		#region Types

		public enum EU_LANG { UA }

		// 0 is no block type: a failed ParseCryptoHeader leaves it there.
		public enum EU_HEADER_PART_TYPE { SIGNED = 1, ENCRYPTED, STAMPED, CERTCRYPT }

		public enum EU_ASIC_TYPE { UNKNOWN, S }

		public class EUSignCPException : Exception
		{
			public int errorCode;

			public EUSignCPException(int errorCode) : base(GetErrorMessage(errorCode))
			{
				this.errorCode = errorCode;
			}
		}

		public struct SYSTEMTIME
		{
			public int wYear, wMonth, wDay, wHour, wMinute, wSecond, wMilliseconds;

			public SYSTEMTIME(DateTime time)
			{
				wYear = time.Year; wMonth = time.Month; wDay = time.Day;
				wHour = time.Hour; wMinute = time.Minute; wSecond = time.Second; wMilliseconds = time.Millisecond;
			}
		}

		public struct EU_KEY_MEDIA
		{
			public int typeIndex, deviceIndex;
			public string password;
		}

		public struct EU_TRANSPORT_HEADER
		{
			public int receiptNumber;
			public byte[] cryptoData;
		}

		public struct EU_CRYPTO_HEADER
		{
			public EU_HEADER_PART_TYPE headerType;
			public int headerSize;
			public byte[] cryptoData;
		}

		public class EU_CERT_OWNER_INFO
		{
			public bool filled;
			public string issuer, issuerCN, serial, subject, subjCN, subjOrg, subjOrgUnit, subjTitle, subjState, subjLocality,
				subjFullName, subjAddress, subjPhone, subjEMail, subjDNS, subjEDRPOUCode, subjDRFOCode;
		}

		// time is DateTime.MinValue unless timeAvail.
		public class EU_SIGN_INFO : EU_CERT_OWNER_INFO
		{
			public bool timeAvail, timeStamp;
			public SYSTEMTIME time = new SYSTEMTIME(DateTime.MinValue);
		}

		public class EU_SENDER_INFO : EU_SIGN_INFO { }

		// Fields this stand-in does not fill stay null, 0 or false.
		public class EU_CERT_INFO_EX : EU_CERT_OWNER_INFO
		{
			public int version, publicKeyBits, chainLength, publicKeyType, keyUsageType, limitValue;
			public SYSTEMTIME certBeginTime, certEndTime, privKeyBeginTime, privKeyEndTime;
			public bool privKeyTimesExists, powerCert, subjType, subjCA, limitValueAvailable, qscd;
			public string publicKey, publicKeyID, issuerPublicKeyID, keyUsage, extKeyUsages, policies, crlDistribPoint1, crlDistribPoint2,
				UPN, RSAModul, RSAExponent, OCSPAccessInfo, issuerAccessInfo, TSPAccessInfo, limitValueCurrency,
				subjUNZR, subjCountry, fingerprint, subjNBUCode, subjSPFMCode, subjOCode, subjOUCode, subjUserCode;
			public SubjectType subjectType;
			public SubjectSubType subjectSubType;
		}

		#endregion
	}
}
