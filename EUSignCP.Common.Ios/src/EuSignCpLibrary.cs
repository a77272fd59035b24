/*
 * Wraps a native signing library (IEUSignCP) to verify signatures, sign data, and wrap or unwrap
 * tax report transport containers. The constructor configures the process-wide library once, under
 * a static lock, and creates a library context for each instance. A ReadPrivateKey overload must
 * run next to open the private-key context that Sign, ProtectTaxReport and the encrypted branch of
 * UnProtectTaxReceipt use. Reading a key tries certificates cached in a folder named by a SHA-256
 * hash, then a CMP download that fills that cache, then a temporary file-store setting. Native
 * calls return integer codes, which RaiseErrorIfNeeded turns into SignLibraryException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using EUSignCP.ios;
using AltaLia.EuSignCpWrapper.Entities.Enums;
using AltaLia.EuSignCpWrapper.Entities.Interfaces;
using AltaLia.EuSignCpWrapper.Entities.Models;
using AltaLia.EuSignCpWrapper.Entities.Models.Exceptions;

namespace EUSignCP.Common.Ios
{
	/// <summary>
	/// Each instance owns two native handles, a library context and a key context. The library
	/// configuration behind them is shared by every instance in the process.
	/// </summary>
	public class EuSignCpLibrary : IEuSignCpLibrary, IDigitalSignaturer
	{
		/// <summary>
		/// Created by CtxCreate in the constructor, and the context into which keys are read.
		/// UnloadLibrary frees it and resets it to zero.
		/// </summary>
		private IntPtr _context;
		/// <summary>
		/// Handle of the loaded key. Zero means no key is loaded, which Sign checks before signing;
		/// UnloadPrivateKey and UnloadLibrary reset it to zero.
		/// </summary>
		private IntPtr _privateKeyContext;
		/// <summary>
		/// Cache folder of the most recent ReadPrivateKey call. It is set before
		/// LoadCachedCertificates and DownloadCertificatesFromCmp run, because both read it.
		/// </summary>
		private string _cachePath;
		/// <summary>
		/// CA list from the constructor. When ReadPrivateKey gets a null CASettings, the CMP
		/// addresses of every entry here are tried.
		/// </summary>
		private readonly List<CASettings> _cas;

		private const string EU_CACHE_FOLDER = "EuSignCpData";
		private PrivateKeyInfo _privateKeyInfo;
		/// <summary>
		/// The getter throws until a ReadPrivateKey call has stored a value. It also throws after a
		/// read whose owner info was not filled, because that read stores null.
		/// </summary>
		public PrivateKeyInfo PrivateKeyInfo
		{
			get
			{
				if (_privateKeyInfo == null)
				{
					throw new ArgumentNullException(nameof(PrivateKeyInfo), "Use ReadPrivateKey first");
				}
				return _privateKeyInfo;
			}
		}

		public EuSignCpLibrary(List<CASettings> cas, byte[] p7bCertificates)
		{
			_context = IntPtr.Zero;
			_privateKeyContext = IntPtr.Zero;

			// Runs on every construction, before the one-time initialization check.
			IEUSignCP.SetThrowExceptions(false, IEUSignCP.EU_LANG.UA);
			_cas = cas;

			// Library initialization is process-wide and only happens on first use. Later
			// instances skip it, so their cas and p7bCertificates arguments are not applied to the
			// library settings, though _cas is still stored for CMP lookups.
			if (IEUSignCP.IsInitialized() == false)
			{
				// Takes the same static lock that the CMP downloads take, so configuration does
				// not overlap a download.
				lock (_lock)
				{
					IEUSignCP.SetUIMode(false);
					// The steps run in the listed order and stop at the first failing code, which
					// throws. If LoadCas fails, for example, the TSP, LDAP and SaveCertificates
					// steps never run. LoadCas reads cas[0], so an empty list fails here.
					RaiseErrorIfNeeded(
						IEUSignCP.Initialize,
						() => IEUSignCP.SetRuntimeParameter("SaveSettings", 0),
						() => IEUSignCP.SetModeSettings(false),
						() => IEUSignCP.SetFileStoreSettings(string.Empty, false, true, false, false, false, false, 24 * 3600),
						() => IEUSignCP.SetProxySettings(false, true, string.Empty, string.Empty, string.Empty, string.Empty, true),
						() => IEUSignCP.SetOCSPSettings(true, true, "czo.gov.ua", "80"),
						() => IEUSignCP.SetOCSPAccessInfoModeSettings(true),
						() => LoadCas(cas),
						() => IEUSignCP.SetTSPSettings(true, "acskidd.gov.ua", "80"),
						() => IEUSignCP.SetLDAPSettings(false, string.Empty, string.Empty, true, string.Empty, string.Empty),
						() => IEUSignCP.SaveCertificates(p7bCertificates));

					IEUSignCP.SetUIMode(false);
				}
			}

			// Runs for every instance, whether or not this instance performed the initialization.
			RaiseErrorIfNeeded(IEUSignCP.CtxCreate(out _context));
		}

		/// <summary>
		/// The container type is found by probing sign, then the matching native verify call runs.
		/// Data holds the signed content for Binary containers; for the other types it is the data
		/// argument passed through unchanged.
		/// </summary>
		public VerifyModel Verify(byte[] sign, byte[] data = null)
		{

			if (sign == null || sign.Length == 0)
			{
				throw new ArgumentException("Sign cannot be null or empty", nameof(sign));
			}

			IEUSignCP.EU_SIGN_INFO verifyInfo = new IEUSignCP.EU_SIGN_INFO();
			byte[] receivedData = data;
			SignContainerType containerType = GetSignContainerType(sign);
			int error = 0;

			switch (containerType)
			{
				case SignContainerType.Binary:
					// The data argument is ignored here, because the embedded content comes back
					// through receivedData.
					error = IEUSignCP.VerifyDataInternal(sign, out receivedData, out verifyInfo);
					break;
				case SignContainerType.Raw:
					// Raw signatures carry no content, so the caller's data is the external data
					// being checked.
					error = IEUSignCP.RawVerifyData(sign, data, out verifyInfo);
					break;
				case SignContainerType.PDF:
					error = IEUSignCP.PDFVerifyData(0, sign, out verifyInfo);
					break;
				case SignContainerType.XAdES:
				case SignContainerType.ASiC:
				case SignContainerType.ASiC_S:
					throw new System.NotImplementedException($"{nameof(EuSignCpLibrary)}.{nameof(Verify)} currently not implemented for {nameof(SignContainerType)}.{containerType:G}");
				case SignContainerType.Unknown:
				default:
					// Always throws, because the bad-parameter code is not success. The break
					// below is never reached.
					RaiseErrorIfNeeded((int)ErrorCode.EU_ERROR_BAD_PARAMETER);
					break;
			}

			RaiseErrorIfNeeded(error);

			var result = new VerifyModel
			{
				SignContainerType = containerType,
				Data = receivedData,
				SignInfo = ToSignInfo(verifyInfo)
			};

			return result;
		}

		/// <summary>
		/// Only Binary containers are produced. Any other container type throws without touching
		/// the key.
		/// </summary>
		public byte[] Sign(byte[] data, SignContainerType signContainer = SignContainerType.Binary)
		{
			if (_privateKeyContext == IntPtr.Zero)
			{
				throw new InvalidOperationException($"{nameof(ReadPrivateKey)} must be called before {nameof(Sign)}");
			}

			byte[] resultData;
			if (signContainer == SignContainerType.Binary)
			{
				RaiseErrorIfNeeded(IEUSignCP.CtxSignData(_privateKeyContext, 1, data, false, true, out resultData));
			}
			else
			{
				throw new System.NotImplementedException();
			}

			return resultData;
		}

		/// <summary>
		/// Forwards the flag to the library-wide mode setting, so the change affects every
		/// instance.
		/// </summary>
		public void SetOffline(bool isEnabled = true)
		{
			RaiseErrorIfNeeded(IEUSignCP.SetModeSettings(isEnabled));
		}

		# region ReadPrivateKey

		/// <summary>
		/// Resolves the names to indexes by taking the first provider whose Type equals typeName
		/// and the first device whose Name equals deviceName, so duplicate names resolve to the
		/// first match. Every call enumerates all media types and devices again.
		/// </summary>
		public PrivateKeyInfo ReadPrivateKey(string typeName, string deviceName, string password, CASettings cas)
		{
			KeyProvider currentKeyProvider = GetKeyProviders().FirstOrDefault(p => p.Type.Equals(typeName));

			if (currentKeyProvider == null)
			{
				throw new ArgumentNullException(nameof(currentKeyProvider), "EuSign library CurrentKeyProvider not found");
			}

			Device currentDevice = currentKeyProvider.Providers.FirstOrDefault(d => d.Name.Equals(deviceName));

			if (currentDevice == null)
			{
				throw new ArgumentNullException(nameof(currentDevice), "EuSign library CurrentDevice not found");
			}

			// deviceName is passed on because it names the certificate cache folder for this key.
			return ReadPrivateKey(currentKeyProvider.TypeIndex, currentDevice.Index, deviceName, password, cas);
		}

		public PrivateKeyInfo ReadPrivateKey(int typeIndex, int deviceIndex, string deviceName, string password, CASettings cas)
		{
			IEUSignCP.EU_KEY_MEDIA keyMedia = new IEUSignCP.EU_KEY_MEDIA
			{
				typeIndex = typeIndex,
				deviceIndex = deviceIndex,
				password = password
			};

			// The cache is keyed by the device name, not by the key, so every key read from the
			// same device name shares one folder.
			_cachePath = GenerateCachePath(deviceName);
			bool success = LoadCachedCertificates();

			// Second stage: the CMP download. It returns false without a network call when cas
			// says the certificates are inside the key.
			if (!success)
			{
				success = DownloadCertificatesFromCmp(keyMedia, cas);
			}

			if (!success)
			{
				// Last stage: the file store points at the cache folder for this read only. The
				// flag passed before the 24 * 3600 value is true here, while the constructor and
				// the reset below pass false.
				IEUSignCP.SetFileStoreSettings(_cachePath, false, true, false, false, false, true, 24 * 3600);
			}

			IEUSignCP.EU_CERT_OWNER_INFO ownerInfo;
			RaiseErrorIfNeeded(IEUSignCP.CtxReadPrivateKey(_context, keyMedia, out ownerInfo, out _privateKeyContext));

			// Restores the file-store settings that the constructor applied.
			IEUSignCP.SetFileStoreSettings(string.Empty, false, true, false, false, false, false, 24 * 3600);
			
			// When the owner info is not filled, the method returns null and stores null, so the
			// PrivateKeyInfo getter throws afterwards.
			PrivateKeyInfo privateKeyInfo = ownerInfo.filled
				? new PrivateKeyInfo
				{
					Owner = ToCertificateOwner(ownerInfo),
					Certificates = GetCertificatesByPrivateKey()
				}
				: null;

			_privateKeyInfo = privateKeyInfo;
			return privateKeyInfo;
		}

		/// <summary>
		/// Reads the whole file and passes on the bytes, so the cache folder depends on the file's
		/// content, not its path.
		/// </summary>
		public PrivateKeyInfo ReadPrivateKey(string filePath, string password, CASettings cas)
		{
			if (string.IsNullOrWhiteSpace(filePath))
			{
				throw new ArgumentNullException(nameof(filePath), "Path cannot be null or empty");
			}

			if (File.Exists(filePath) == false)
			{
				throw new FileNotFoundException($"File \"{filePath}\" doesn't exists");
			}

			byte[] privateKey = File.ReadAllBytes(filePath);
			return ReadPrivateKey(privateKey, password, cas);
		}

		/// <summary>
		/// Same three-stage certificate lookup as the device overload, but keyed by the raw key
		/// bytes. This overload also requires a non-blank password.
		/// </summary>
		public PrivateKeyInfo ReadPrivateKey(byte[] rawKey, string password, CASettings cas)
		{
			if (rawKey == null || rawKey.Length == 0)
			{
				throw new ArgumentNullException(nameof(rawKey), "Key cannot be null or empty");
			}

			if (string.IsNullOrWhiteSpace(password))
			{
				throw new ArgumentNullException(nameof(password), "Password cannot be null or empty");
			}

			// Hashing the same bytes gives the same folder that SaveCertificateToCache writes to.
			_cachePath = GenerateCachePath(rawKey);
			bool success = LoadCachedCertificates();

			if (!success)
			{
				success = DownloadCertificatesFromCmp(rawKey, password, cas);
			}

			if (!success)
			{
				IEUSignCP.SetFileStoreSettings(_cachePath, false, true, false, false, false, true, 24 * 3600);
			}

			IEUSignCP.EU_CERT_OWNER_INFO ownerInfo;
			RaiseErrorIfNeeded(IEUSignCP.CtxReadPrivateKeyBinary(_context, rawKey, password, out _privateKeyContext, out ownerInfo));

			IEUSignCP.SetFileStoreSettings(string.Empty, false, true, false, false, false, false, 24 * 3600);

			var privateKeyInfo = ownerInfo.filled
				? new PrivateKeyInfo
				{
					Owner = ToCertificateOwner(ownerInfo),
					Certificates = GetCertificatesByPrivateKey()
				}
				: null;

			_privateKeyInfo = privateKeyInfo;
			return privateKeyInfo;
		}
		# endregion

		# region ReadPrivateKey private methods
		/// <summary>
		/// Writes certificate.cer into the folder that GenerateCachePath gives for these key bytes.
		/// LoadCachedCertificates picks only .p7b files, so a folder holding just this file still
		/// counts as a cache miss.
		/// </summary>
		public static void SaveCertificateToCache(byte[] privateKey, byte[] certificate)
		{
			string cachePath = GenerateCachePath(privateKey);

			if (Directory.Exists(cachePath) == false)
			{
				Directory.CreateDirectory(cachePath);
			}

			File.WriteAllBytes(Path.Combine(cachePath, "certificate.cer"), certificate);
		}

		/// <summary>
		/// SHA-256 gives 32 bytes. BitConverter renders them as dash-separated pairs such as
		/// "AB-CD-..."; removing the dashes and lowercasing leaves a 64-character hex folder name
		/// under Resources/EuSignCpData.
		/// </summary>
		public static string GenerateCachePath(byte[] rawKey)
		{
			using (var sha256 = SHA256.Create())
			{
				string keyHash = BitConverter.ToString(sha256.ComputeHash(rawKey))
					.Replace("-", "").ToLowerInvariant();

				string cachePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Resources), EU_CACHE_FOLDER, keyHash);
				return cachePath;
			}
		}

		/// <summary>
		/// Same path scheme, hashing the UTF-8 bytes of the string instead of raw bytes.
		/// </summary>
		public static string GenerateCachePath(string rawKey)
		{
			using (var sha256 = SHA256.Create())
			{
				string keyHash = BitConverter.ToString(sha256.ComputeHash(Encoding.UTF8.GetBytes(rawKey)))
					.Replace("-", "").ToLowerInvariant();

				string cachePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Resources), EU_CACHE_FOLDER, keyHash);
				return cachePath;
			}
		}
		# endregion

		/// <summary>
		/// Unwraps a receipt layer by layer. An optional transport header is read first, then each
		/// crypto block is verified, decrypted or skipped until no header remains. Library mode is
		/// forced online for the work.
		/// </summary>
		public TransportContainer UnProtectTaxReceipt(byte[] receiptString)
		{
			byte[] receivedByteData = receiptString; 
			IEUSignCP.EU_TRANSPORT_HEADER emTsHeader;
			IEUSignCP.EU_CRYPTO_HEADER emBlockHeader;
			IEUSignCP.EU_SIGN_INFO verifyInfo;
			IEUSignCP.EU_SENDER_INFO senderInfo;
			TransportContainer result = new TransportContainer { ReceiptNumber = 0, SenderInfo = new List<SignInfo>(), SignInfo = new List<SignInfo>() };

			bool previousMode;
			// Saves the current mode so it can be restored once the layers are unwrapped.
			RaiseErrorIfNeeded(IEUSignCP.GetModeSettings(out previousMode));
			SetOffline(false);

			try
			{
				int headerError = IEUSignCP.ParseTransportHeader(receivedByteData, out emTsHeader);
				// The formats-failed code means the input has no transport header. The whole input
				// is then treated as crypto blocks, and ReceiptNumber stays 0. The same code is
				// also tolerated when it arrives as an exception.
				if (headerError != (int)ErrorCode.EU_ERROR_PKI_FORMATS_FAILED)
				{
					RaiseErrorIfNeeded(headerError);

					// A transport header without crypto data makes the method return null instead
					// of a container.
					if (emTsHeader.cryptoData == null)
					{
						return null;
					}

					result.ReceiptNumber = emTsHeader.receiptNumber;
					receivedByteData = emTsHeader.cryptoData;
				}
			}
			catch (IEUSignCP.EUSignCPException ex)
			{
				if (ex.errorCode != (int)ErrorCode.EU_ERROR_PKI_FORMATS_FAILED)
				{
					throw ex;
				}
			}

			while (true)
			{
				// Reassigned on every pass, so when the loop ends Data holds the innermost payload
				// reached.
				result.Data = receivedByteData;
				try
				{
					int blockError = IEUSignCP.ParseCryptoHeader(receivedByteData, out emBlockHeader);
					// A bad-parameter code, returned or thrown, means the data has no further
					// crypto header. This is the normal end of the loop.
					if (blockError == (int)ErrorCode.EU_ERROR_BAD_PARAMETER)
					{
						break;
					}
					RaiseErrorIfNeeded(blockError);
				}
				catch (IEUSignCP.EUSignCPException ex)
				{
					if (ex.errorCode != (int)ErrorCode.EU_ERROR_BAD_PARAMETER)
					{
						throw ex;
					}

					break;
				}

				byte[] receivedCrypt = emBlockHeader.cryptoData;

				switch (emBlockHeader.headerType)
				{
					case IEUSignCP.EU_HEADER_PART_TYPE.SIGNED:
						// The verified inner content becomes the next input. The continue skips
						// the slicing below, because the inner content starts a fresh block.
						RaiseErrorIfNeeded(IEUSignCP.VerifyDataInternal(receivedCrypt, out receivedByteData, out verifyInfo));
						result.SignInfo.Add(ToSignInfo(verifyInfo));
						continue;

					case IEUSignCP.EU_HEADER_PART_TYPE.ENCRYPTED:
						// Decryption uses the loaded key context, so ReadPrivateKey must have been
						// called for encrypted receipts.
						RaiseErrorIfNeeded(IEUSignCP.CtxDevelopData(_privateKeyContext, receivedCrypt, null, out receivedByteData, out senderInfo));
						result.SenderInfo.Add(ToSenderInfo(senderInfo));
						continue;

					case IEUSignCP.EU_HEADER_PART_TYPE.STAMPED:
					case IEUSignCP.EU_HEADER_PART_TYPE.CERTCRYPT:
						// Stamped and certificate blocks are not processed. They are cut away by
						// the slicing below, and parsing continues with the bytes after them.
						break;

					default:
						return result;
				}

				// The next block starts after this header and its data. For example, a 200-byte
				// buffer with headerSize 20 and 80 bytes of crypto data leaves bytes 100 to 199, a
				// 100-byte next block.
				int nCryptHeaderSize = emBlockHeader.headerSize + receivedCrypt.Length;
				byte[] pNextBlock = new byte[receivedByteData.Length - nCryptHeaderSize];
				Buffer.BlockCopy(receivedByteData, nCryptHeaderSize, pNextBlock, 0, pNextBlock.Length);
				receivedByteData = pNextBlock;
			}

			// The previous mode is restored only on this path. The early returns and any thrown
			// exception leave the library in online mode.
			SetOffline(previousMode);

			return result;
		}

		/// <summary>
		/// Builds the layers that UnProtectTaxReceipt peels. The report is signed and given a
		/// SIGNED header, then enveloped for the recipient and given an ENCRYPTED header. The own
		/// certificate with a CERTCRYPT header is put in front, that whole buffer is signed and
		/// given a SIGNED header, and a transport header is added last. It relies on a key loaded
		/// by ReadPrivateKey.
		/// </summary>
		public byte[] ProtectTaxReport(string senderEMail, byte[] recipientCertificate, string reportName, byte[] report)
		{
			int signFlags = 1;
			bool certsAttached = true;
			byte[][] recipientCerts = new[] { recipientCertificate };

			byte[] previousCrypt;
			RaiseErrorIfNeeded(IEUSignCP.CtxSignData(_privateKeyContext, signFlags, report, false, certsAttached, out previousCrypt));

			byte[] crypt;
			RaiseErrorIfNeeded(IEUSignCP.AppendCryptoHeader("UA1", IEUSignCP.EU_HEADER_PART_TYPE.SIGNED, previousCrypt, out crypt));

			byte[] encrypted;
			RaiseErrorIfNeeded(IEUSignCP.CtxEnvelopData(_privateKeyContext, recipientCerts, 2, false, false, crypt, out encrypted));
			RaiseErrorIfNeeded(IEUSignCP.AppendCryptoHeader("UA1", IEUSignCP.EU_HEADER_PART_TYPE.ENCRYPTED, encrypted, out crypt));

			byte[] ownCertificate;
			IEUSignCP.EU_CERT_INFO_EX ownCertificateInfo;
			RaiseErrorIfNeeded(IEUSignCP.CtxGetOwnCertificate(_privateKeyContext, 1, 16, out ownCertificateInfo, out ownCertificate));

			byte[] ownCertificateWithHeader;
			RaiseErrorIfNeeded(IEUSignCP.AppendCryptoHeader("UA1", IEUSignCP.EU_HEADER_PART_TYPE.CERTCRYPT, ownCertificate, out ownCertificateWithHeader));

			// The certificate block is placed first, so a reader meets CERTCRYPT, which is
			// skipped, before the ENCRYPTED block.
			byte[] ownCertificateWithCrypt = new byte[ownCertificateWithHeader.Length + crypt.Length];
			ownCertificateWithHeader.CopyTo(ownCertificateWithCrypt, 0);
			crypt.CopyTo(ownCertificateWithCrypt, ownCertificateWithHeader.Length);

			// The same variable is both input and output. The out argument replaces the buffer
			// with its signed form.
			RaiseErrorIfNeeded(IEUSignCP.CtxSignData(_privateKeyContext, signFlags, ownCertificateWithCrypt, false, certsAttached, out ownCertificateWithCrypt));
			RaiseErrorIfNeeded(IEUSignCP.AppendCryptoHeader("UA1", IEUSignCP.EU_HEADER_PART_TYPE.SIGNED, ownCertificateWithCrypt, out ownCertificateWithCrypt));

			byte[] result;
			RaiseErrorIfNeeded(IEUSignCP.AppendTransportHeader("UA1", reportName, senderEMail, ownCertificate, ownCertificateWithCrypt, out result));

			return result;
		}

		/// <summary>
		/// A null settings object counts as having a CMP server, matching the download path, which
		/// then uses every CMP address from the constructor list.
		/// </summary>
		private bool IsExistCmpServer(CASettings settings)
		{
			if (settings == null)
			{
				return true;
			}

			return !string.IsNullOrWhiteSpace(settings.CmpAddress);
		}

		/// <summary>
		/// Frees only the key context. The library context stays valid, so another key can be read
		/// afterwards.
		/// </summary>
		public void UnloadPrivateKey()
		{
			if (_privateKeyContext != IntPtr.Zero)
			{
				IEUSignCP.CtxFree(_privateKeyContext);
			}

			_privateKeyContext = IntPtr.Zero;
		}

		/// <summary>
		/// typeIndex is captured by both lambdas and advanced through the ref parameter, so each
		/// call sees the current index. The devices of each type are enumerated inside the loop
		/// body.
		/// </summary>
		public List<KeyProvider> GetKeyProviders()
		{
			int typeIndex = 0;
			string typeDescription = string.Empty;
			var result = new List<KeyProvider>();

			InternalForEach(() => IEUSignCP.EnumKeyMediaTypes(typeIndex, out typeDescription),
				() => result.Add(new KeyProvider(typeIndex, typeDescription, GetKeyProvidersByType(typeIndex))), ref typeIndex);

			return result;
		}

		/// <summary>
		/// Frees the key context before the library context, then calls the static Finalize.
		/// Finalize affects the whole process, not just this instance.
		/// </summary>
		public void UnloadLibrary()
		{
			if (_privateKeyContext != IntPtr.Zero)
			{
				IEUSignCP.CtxFree(_privateKeyContext);
				_privateKeyContext = IntPtr.Zero;
			}

			if (_context != IntPtr.Zero)
			{
				IEUSignCP.CtxFree(_context);
				_context = IntPtr.Zero;
			}

			IEUSignCP.Finalize();
		}

		#region Private methods
		private int SetCmpFromCASettings(CASettings cas)
		{
			// The CMP port is always "80", whatever the settings hold.
			return IEUSignCP.SetCMPSettings(true, cas.CmpAddress, "80", string.Empty);
		}

		/// <summary>
		/// Every issuer CN of every CA is mapped to that CA's OCSP access point. Only the first CA
		/// becomes the CMP server, and only that call's code is returned.
		/// </summary>
		private int LoadCas(List<CASettings> cas)
		{
			CASettings firstCa = cas[0];

			foreach (CASettings ca in cas)
			{
				foreach (string issuerCN in ca.IssuerCNs)
				{
					IEUSignCP.SetOCSPAccessInfoSettings(issuerCN, ca.OcspAccessPointAddress, ca.OcspAccessPointPort);
				}
			}

			return SetCmpFromCASettings(firstCa);
		}

		private bool DownloadCertificatesFromCmp(IEUSignCP.EU_KEY_MEDIA keyMedia, CASettings cas)
		{
			// When the certificates are inside the key, there is nothing to download. Returning
			// false sends the caller to the file-store fallback.
			if (cas != null && cas.CertsInKey)
			{
				return false;
			}

			// A null cas means every CMP address from the constructor list is tried. Each address
			// gets port "80".
			string[] cmps = (cas == null) ? _cas.Select(s => s.CmpAddress).ToArray() : new[] { cas.CmpAddress };
			string[] ports = cmps.Select(s => "80").ToArray();

			lock (_lock)
			{
				bool previousMode;
				RaiseErrorIfNeeded(IEUSignCP.GetModeSettings(out previousMode));
				// The download needs online mode. The previous mode is restored only after the
				// certificates have been saved.
				if (previousMode)
				{
					SetOffline(false);
				}
				byte[] keyInfo;
				
				RaiseErrorIfNeeded(IEUSignCP.GetKeyInfo(keyMedia, out keyInfo));
				byte[] p7BCertificate;
				RaiseErrorIfNeeded(IEUSignCP.GetCertificatesByKeyInfo(keyInfo, cmps, ports, out p7BCertificate));

				// An empty or null result is a miss. The caller then falls back to the file-store
				// setting.
				if (p7BCertificate == null || p7BCertificate.Any() == false)
				{
					return false;
				}

				RaiseErrorIfNeeded(IEUSignCP.SaveCertificates(p7BCertificate));

				SetOffline(previousMode);
				if (Directory.Exists(_cachePath) == false)
				{
					Directory.CreateDirectory(_cachePath);
				}

				// Writes certificates.p7b, which is the file LoadCachedCertificates later finds in
				// this folder.
				File.WriteAllBytes(Path.Combine(_cachePath, "certificates.p7b"), p7BCertificate);
				return true;
			}
		}

		/// <summary>
		/// Same flow as the device overload, except the key info comes from the raw key bytes and
		/// password.
		/// </summary>
		private bool DownloadCertificatesFromCmp(byte[] rawKey, string password, CASettings cas)
		{
			if (cas != null && cas.CertsInKey)
			{
				return false;
			}

			string[] cmps = (cas == null) ? _cas.Select(s => s.CmpAddress).ToArray() : new[] { cas.CmpAddress };
			string[] ports = cmps.Select(s => "80").ToArray();
			
			lock (_lock)
			{
				bool previousMode;
				RaiseErrorIfNeeded(IEUSignCP.GetModeSettings(out previousMode));
				if (previousMode)
				{
					SetOffline(false);
				}

				byte[] keyInfo;
				RaiseErrorIfNeeded(IEUSignCP.GetKeyInfoBinary(rawKey, password, out keyInfo));
				byte[] p7BCertificate;
				RaiseErrorIfNeeded(IEUSignCP.GetCertificatesByKeyInfo(keyInfo, cmps, ports, out p7BCertificate));

				if (p7BCertificate == null || p7BCertificate.Any() == false)
				{
					return false;
				}

				RaiseErrorIfNeeded(IEUSignCP.SaveCertificates(p7BCertificate));
				SetOffline(previousMode);

				if (Directory.Exists(_cachePath) == false)
				{
					Directory.CreateDirectory(_cachePath);
				}

				File.WriteAllBytes(Path.Combine(_cachePath, "certificates.p7b"), p7BCertificate);
				return true;
			}
		}

		private bool LoadCachedCertificates()
		{
			if (Directory.Exists(_cachePath) == false)
			{
				return false;
			}

			var dirInfo = new DirectoryInfo(_cachePath);
			FileInfo[] files = dirInfo.GetFiles();

			if (files.Length == 0)
			{
				return false;
			}

			// The first file whose extension contains ".p7b", in the order GetFiles returns them,
			// is loaded into the library's certificate store.
			FileInfo first = files.FirstOrDefault(s => s.Extension.Contains(".p7b"));

			if (first == null)
			{
				return false;
			}

			RaiseErrorIfNeeded(IEUSignCP.SaveCertificates(File.ReadAllBytes(first.FullName)));
			return true;
		}

		/// <summary>
		/// Enumerates the loaded key's certificates until the end-of-enumeration code; iterator is
		/// advanced by InternalForEach.
		/// </summary>
		private List<CertificateInfo> GetCertificatesByPrivateKey()
		{
			IEUSignCP.EU_CERT_INFO_EX info = new IEUSignCP.EU_CERT_INFO_EX();
			int iterator = 0;
			var result = new List<CertificateInfo>();
			byte[] certificate = null;

			InternalForEach(
				() => IEUSignCP.CtxEnumOwnCertificates(_privateKeyContext, iterator, out info, out certificate),
				() => result.Add(ToCertificateInfo(info)), ref iterator);

			return result;
		}

		/// <summary>
		/// The probes run in order: Binary, PDF, XAdES, then ASiC. Any probe error other than
		/// formats-failed throws from IsContainerType instead of moving to the next probe.
		/// </summary>
		private SignContainerType GetSignContainerType(byte[] sign)
		{
			if (IsContainerType(() =>
			{
				return IEUSignCP.GetSignsCount(sign, out int signCount);
			}))
			{
				return SignContainerType.Binary;
			}

			if (IsContainerType(() =>
				{
					return IEUSignCP.PDFGetSignsCount(sign, out int signCount);
				}))
			{
				return SignContainerType.PDF;
			}

			//XAdES
			if (IsContainerType(() =>
				{
					return IEUSignCP.XAdESGetSignsCount(sign, out int signCount);
				}))
			{
				return SignContainerType.XAdES;
			}

			//ASICs
			IEUSignCP.EU_ASIC_TYPE asicType = IEUSignCP.EU_ASIC_TYPE.UNKNOWN;

			if (IsContainerType(() => IEUSignCP.ASiCGetASiCType(sign, out asicType)))
			{
				return (asicType == IEUSignCP.EU_ASIC_TYPE.S) ? SignContainerType.ASiC_S : SignContainerType.ASiC;
			}

			// When no probe recognizes the data, length decides the type. A 64-byte input becomes
			// Raw; a 150-byte input becomes Unknown, which Verify rejects.
			if (sign.Length >= 100)
			{
				return SignContainerType.Unknown;
			}

			return SignContainerType.Raw;
		}

		private List<Device> GetKeyProvidersByType(int typeIndex)
		{
			int deviceIndex = 0;
			string deviceName = string.Empty;
			var result = new List<Device>();

			InternalForEach(() => IEUSignCP.EnumKeyMediaDevices(typeIndex, deviceIndex, out deviceName),
				() => result.Add(new Device(deviceIndex, deviceName)), ref deviceIndex);

			return result;
		}

		/// <summary>
		/// Calls getNext until it returns something other than success, running doInCycle after
		/// each success. End-of-enumeration passes RaiseErrorIfNeeded and exits the loop; any other
		/// code throws. With two items, the body runs twice and iterator ends at 3.
		/// </summary>
		private static void InternalForEach(Func<int> getNext, Action doInCycle, ref int iterator)
		{
			int result = IEUSignCP.EU_ERROR_NONE;

			while (result == IEUSignCP.EU_ERROR_NONE)
			{
				result = getNext.Invoke();
				if (result == IEUSignCP.EU_ERROR_NONE)
				{
					doInCycle.Invoke();
				}
				else
				{
					RaiseErrorIfNeeded(result);
				}

				iterator++;
			}
		}

		/// <summary>
		/// Success means the probe recognized the format and formats-failed means it did not. Any
		/// other code is a real failure and throws.
		/// </summary>
		private bool IsContainerType(Func<int> getContainerTypeFunc)
		{
			int result = getContainerTypeFunc.Invoke();

			switch (result)
			{
				case IEUSignCP.EU_ERROR_NONE:
					return true;
				case (int)ErrorCode.EU_ERROR_PKI_FORMATS_FAILED:
					return false;
				default:
					throw new SignLibraryException(result, IEUSignCP.GetErrorMessage(result));
			}
		}

		/// <summary>
		/// Runs the actions in order and stops at the first one whose code throws.
		/// </summary>
		private static void RaiseErrorIfNeeded(params Func<int>[] actions)
		{
			foreach (Func<int> action in actions)
			{
				RaiseErrorIfNeeded(action.Invoke());
			}
		}

		private static void RaiseErrorIfNeeded(int error)
		{
			switch (error)
			{
				case IEUSignCP.EU_ERROR_NONE:
				// The end-of-enumeration warning is accepted as success everywhere this helper is
				// used, including the constructor's configuration steps.
				case (int)ErrorCode.EU_WARNING_END_OF_ENUM:
					return;
			}

			throw new SignLibraryException(error, IEUSignCP.GetErrorMessage(error));
		}

		/// <summary>
		/// Copies the fields of a signature record one to one; only the signing time is converted,
		/// through ToDateTime.
		/// </summary>
		private static SignInfo ToSignInfo(IEUSignCP.EU_SIGN_INFO model)
		{
			return new SignInfo
			{
				Filled = model.filled,
				Issuer = model.issuer,
				IssuerCN = model.issuerCN,
				Serial = model.serial,
				Subject = model.subject,
				SubjCN = model.subjCN,
				SubjOrg = model.subjOrg,
				SubjOrgUnit = model.subjOrgUnit,
				SubjTitle = model.subjTitle,
				SubjState = model.subjState,
				SubjLocality = model.subjLocality,
				SubjFullName = model.subjFullName,
				SubjAddress = model.subjAddress,
				SubjPhone = model.subjPhone,
				SubjEMail = model.subjEMail,
				SubjDNS = model.subjDNS,
				SubjEDRPOUCode = model.subjEDRPOUCode,
				SubjDRFOCode = model.subjDRFOCode,
				TimeAvail = model.timeAvail,
				TimeStamp = model.timeStamp,
				Time = ToDateTime(model.time)
			};
		}

		/// <summary>
		/// Sender records from decryption map to the same SignInfo shape as signature records.
		/// </summary>
		private static SignInfo ToSenderInfo(IEUSignCP.EU_SENDER_INFO model)
		{
			return new SignInfo
			{
				Filled = model.filled,
				Issuer = model.issuer,
				IssuerCN = model.issuerCN,
				Serial = model.serial,
				Subject = model.subject,
				SubjCN = model.subjCN,
				SubjOrg = model.subjOrg,
				SubjOrgUnit = model.subjOrgUnit,
				SubjTitle = model.subjTitle,
				SubjState = model.subjState,
				SubjLocality = model.subjLocality,
				SubjFullName = model.subjFullName,
				SubjAddress = model.subjAddress,
				SubjPhone = model.subjPhone,
				SubjEMail = model.subjEMail,
				SubjDNS = model.subjDNS,
				SubjEDRPOUCode = model.subjEDRPOUCode,
				SubjDRFOCode = model.subjDRFOCode,
				TimeAvail = model.timeAvail,
				TimeStamp = model.timeStamp,
				Time = ToDateTime(model.time)
			};
		}

		/// <summary>
		/// An all-zero native time maps to DateTime.MinValue, because a month or day of 0 is
		/// out of range for DateTime.
		/// </summary>
		private static DateTime ToDateTime(IEUSignCP.SYSTEMTIME time)
		{
			if (time.wYear == 0 && time.wMonth == 0 && time.wDay == 0)
			{
				return DateTime.MinValue;
			}

			return new DateTime(time.wYear, time.wMonth, time.wDay, time.wHour, time.wMinute, time.wSecond, time.wMilliseconds);
		}

		/// <summary>
		/// Copies the certificate fields one to one. Each of the four times goes through
		/// ToDateTime, so an empty native time becomes DateTime.MinValue.
		/// </summary>
		private static CertificateInfo ToCertificateInfo(IEUSignCP.EU_CERT_INFO_EX model)
		{
			return new CertificateInfo
			{
				Filled = model.filled,
				Version = model.version,
				Issuer = model.issuer,
				IssuerCN = model.issuerCN,
				Serial = model.serial,
				Subject = model.subject,
				SubjCN = model.subjCN,
				SubjOrg = model.subjOrg,
				SubjOrgUnit = model.subjOrgUnit,
				SubjTitle = model.subjTitle,
				SubjState = model.subjState,
				SubjLocality = model.subjLocality,
				SubjFullName = model.subjFullName,
				SubjAddress = model.subjAddress,
				SubjPhone = model.subjPhone,
				SubjEMail = model.subjEMail,
				SubjDNS = model.subjDNS,
				SubjEDRPOUCode = model.subjEDRPOUCode,
				SubjDRFOCode = model.subjDRFOCode,
				SubjNBUCode = model.subjNBUCode,
				SubjSPFMCode = model.subjSPFMCode,
				SubjOCode = model.subjOCode,
				SubjOUCode = model.subjOUCode,
				SubjUserCode = model.subjUserCode,
				CertBeginTime = ToDateTime(model.certBeginTime),
				CertEndTime = ToDateTime(model.certEndTime),
				PrivKeyTimesExists = model.privKeyTimesExists,
				PrivKeyBeginTime = ToDateTime(model.privKeyBeginTime),
				PrivKeyEndTime = ToDateTime(model.privKeyEndTime),
				PublicKeyBits = model.publicKeyBits,
				PublicKey = model.publicKey,
				PublicKeyID = model.publicKeyID,
				IssuerPublicKeyID = model.issuerPublicKeyID,
				KeyUsage = model.keyUsage,
				ExtKeyUsages = model.extKeyUsages,
				Policies = model.policies,
				CrlDistribPoint1 = model.crlDistribPoint1,
				CrlDistribPoint2 = model.crlDistribPoint2,
				PowerCert = model.powerCert,
				SubjType = model.subjType,
				SubjCA = model.subjCA,
				ChainLength = model.chainLength,
				UPN = model.UPN,
				PublicKeyType = model.publicKeyType,
				KeyUsageType = model.keyUsageType,
				RSAModul = model.RSAModul,
				RSAExponent = model.RSAExponent,
				OCSPAccessInfo = model.OCSPAccessInfo,
				IssuerAccessInfo = model.issuerAccessInfo,
				TSPAccessInfo = model.TSPAccessInfo,
				LimitValueAvailable = model.limitValueAvailable,
				LimitValue = model.limitValue,
				LimitValueCurrency = model.limitValueCurrency,
				SubjectType = model.subjectType,
				SubjectSubType = model.subjectSubType,
				SubjUNZR = model.subjUNZR,
				SubjCountry = model.subjCountry,
				Fingerprint = model.fingerprint,
				QualifiedElectronicSignatureCreationDevice = model.qscd
			};
		}

		/// <summary>
		/// Copies only the owner's identity fields; no times are converted.
		/// </summary>
		private static CertificateOwner ToCertificateOwner(IEUSignCP.EU_CERT_OWNER_INFO model)
		{
			return new CertificateOwner
			{
				Filled = model.filled,
				Issuer = model.issuer,
				IssuerCN = model.issuerCN,
				Serial = model.serial,
				Subject = model.subject,
				SubjCN = model.subjCN,
				SubjOrg = model.subjOrg,
				SubjOrgUnit = model.subjOrgUnit,
				SubjTitle = model.subjTitle,
				SubjState = model.subjState,
				SubjLocality = model.subjLocality,
				SubjFullName = model.subjFullName,
				SubjAddress = model.subjAddress,
				SubjPhone = model.subjPhone,
				SubjEMail = model.subjEMail,
				SubjDNS = model.subjDNS,
				SubjEDRPOUCode = model.subjEDRPOUCode,
				SubjDRFOCode = model.subjDRFOCode
			};
		}
		#endregion

		/// <summary>
		/// Static, so one lock covers every instance in the process. It is held during one-time
		/// initialization and during both CMP downloads.
		/// </summary>
		private static object _lock = new object();
	}
}
