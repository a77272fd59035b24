/*
 * Encrypts strings with AES in CBC mode, and decrypts strings, byte messages and stored
 * attachments. Each constructor fixes the key and IV once. Three of them derive a hex passphrase
 * with PBKDF2, then expand it with the salt through chained MD5 into a 32-byte key and a 16-byte
 * IV; the fourth takes the key and IV as given. Encrypt puts the fixed marker and the salt in
 * front of the ciphertext, and every Decrypt method drops a 16-byte prefix before decrypting.
 * DecryptAttachment also strips a length header and turns characters back into single bytes.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Encoders;

using Base64 = System.Convert;

namespace AltaLia.Crypting
{
    public class AesCrypting
    {
        /// <summary>
        /// Re-initialised on every Encrypt or Decrypt call, so one instance can encrypt and decrypt
        /// in any order.
        /// </summary>
        private IBufferedCipher _cipher;
        private ICipherParameters _aesKeyParam;

        private const int KeyLength = 32;
        private const int IvLength = 16;

        public byte[] Key { get; set; }
        public byte[] IV { get; set; }
        public byte[] Salt { get; set; }
        public byte[] Passphrase { get; set; }

        //Внимание!!!При изменении этой константы будут некорректно расшифровываться старые ключи
        private readonly byte[] SaltMarker = new byte[] { 0x53, 0x61, 0x6C, 0x74, 0x65, 0x64, 0x5F, 0x5F };

        /// <summary>
        /// Builds a random key from a random 8-byte Salt and 16 random bytes. One PBKDF2 round
        /// turns them into 32 bytes, which become a 64-character hex Passphrase; the 16 random
        /// bytes are not kept.
        /// </summary>
        public AesCrypting()
        {
            _cipher = CipherUtilities.GetCipher("AES/CBC/PKCS5Padding");

            var random = new SecureRandom();
            Salt = new byte[8];
            var newIv = new byte[IvLength];
            random.NextBytes(Salt);
            random.NextBytes(newIv);

            // Rfc2898DeriveBytes takes (password, salt, iterations), so here Salt is the PBKDF2
            // password and newIv is its salt.
            var deriveBytes = new Rfc2898DeriveBytes(Salt, newIv, 1);
            Passphrase = Hex.Encode(deriveBytes.GetBytes(KeyLength));

            var keyIvPair = GenerateKeyAndIv(Salt, Passphrase);
            Key = keyIvPair.Key;
            IV = keyIvPair.IV;

            var paramskey = ParameterUtilities.CreateKeyParameter("AES", Key);
            _aesKeyParam = new ParametersWithIV(paramskey, IV);
        }

        /// <summary>
        /// PBKDF2 is salted with passPhraseKey, which .NET requires to be at least 8 bytes. Because
        /// Salt is fresh and random, two instances built from one passphrase get different keys.
        /// </summary>
        public AesCrypting(byte[] passPhraseKey)
        {
            _cipher = CipherUtilities.GetCipher("AES/CBC/PKCS5Padding");

            var random = new SecureRandom();
            Salt = new byte[8];
            random.NextBytes(Salt);

            var deriveBytes = new Rfc2898DeriveBytes(Salt, passPhraseKey, 1);
            Passphrase = Hex.Encode(deriveBytes.GetBytes(KeyLength));

            var keyIvPair = GenerateKeyAndIv(Salt,Passphrase);
            Key = keyIvPair.Key;
            IV = keyIvPair.IV;

            var paramskey = ParameterUtilities.CreateKeyParameter("AES", Key);
            _aesKeyParam = new ParametersWithIV(paramskey, IV);
        }

        /// <summary>
        /// The same passPhraseKey and salt always yield the same Key and IV, which lets a later
        /// instance decrypt. A null salt falls back to SaltMarker.
        /// </summary>
        public AesCrypting(byte[] passPhraseKey, byte[] salt)
        {
            _cipher = CipherUtilities.GetCipher("AES/CBC/PKCS5Padding");

            Salt = salt??SaltMarker;

            var deriveBytes = new Rfc2898DeriveBytes(Salt, passPhraseKey, 1);
            Passphrase = Hex.Encode(deriveBytes.GetBytes(KeyLength));

            var keyIvPair = GenerateKeyAndIv(Salt, Passphrase);
            Key = keyIvPair.Key;
            IV = keyIvPair.IV;

            var paramskey = ParameterUtilities.CreateKeyParameter("AES", Key);
            _aesKeyParam = new ParametersWithIV(paramskey, IV);
        }

        /// <summary>
        /// Salt and Passphrase stay null here. The padding name is appended to the cipher spec, for
        /// example "NoPadding" gives "AES/CBC/NoPadding".
        /// </summary>
        public AesCrypting(byte[] key, byte[] iv, string padding = "PKCS5Padding")
        {
            _cipher = CipherUtilities.GetCipher("AES/CBC/" + padding);

            var paramskey = ParameterUtilities.CreateKeyParameter("AES", key);
            _aesKeyParam = new ParametersWithIV(paramskey, iv);

            Key = key;
            IV = iv;
        }

        /// <summary>
        /// Chains MD5 digests of password then salt until 48 bytes exist. The key is the first 32
        /// bytes and the IV the next 16.
        /// </summary>
        private static KeyAndIvGenerationResult GenerateKeyAndIv(byte[] salt, byte[] password)
        {
            IDigest digest = new MD5Digest();
            int DIGEST_LENGTH = digest.GetDigestSize();
            // Rounds 48 up to a whole number of digests: with MD5's 16 bytes, (48+15)/16*16 = 48,
            // so the loop runs three times.
            int required_length = (48 + DIGEST_LENGTH - 1) / DIGEST_LENGTH * DIGEST_LENGTH;
            byte[] generatedData = new byte[required_length];
            int generatedLength = 0;
            var initial = new byte[DIGEST_LENGTH];

            for (; generatedLength < 48;)
            {
                // From the second round on, the previous digest is hashed first: D1 =
                // MD5(password|salt), D2 = MD5(D1|password|salt), D3 = MD5(D2|password|salt).
                if (generatedLength > 0) digest.BlockUpdate(initial, 0, initial.Length);
                digest.BlockUpdate(password, 0, password.Length);
                digest.BlockUpdate(salt, 0, salt.Length);
                digest.DoFinal(generatedData, generatedLength);

                // Keeps this round's digest so it can be chained into the next round.
                for (int i = 0; i < DIGEST_LENGTH; ++i)
                    initial[i] = generatedData[i + generatedLength];

                digest.Reset();
                generatedLength += DIGEST_LENGTH;
            }

            var result = new KeyAndIvGenerationResult
            {
                Key = generatedData.SubArray(0, KeyLength),
                IV = generatedData.SubArray(KeyLength, IvLength)
            };
            return result;
        }

        /// <summary>
        /// Before Base64 the output holds 8 marker bytes, then Salt, then the ciphertext. For
        /// example, a 5-byte message pads to one 16-byte block, giving 8+8+16 = 32 bytes and 44
        /// Base64 characters.
        /// </summary>
        public string Encrypt(string message, Encoding encoding)
        {
            _cipher.Init(true, _aesKeyParam);
            var buffer = encoding.GetBytes(message);
            byte[] messageEncrypted = _cipher.DoFinal(buffer);

            byte[] encryptedMessage = new byte[messageEncrypted.Length + Salt.Length + SaltMarker.Length];
            SaltMarker.CopyTo(encryptedMessage, 0);
            Salt.CopyTo(encryptedMessage, SaltMarker.Length);
            messageEncrypted.CopyTo(encryptedMessage, Salt.Length + SaltMarker.Length);
            return Base64.ToBase64String(encryptedMessage);
        }

        /// <summary>
        /// Skips the first 16 bytes, which covers Encrypt's marker plus an 8-byte salt. The salt
        /// stored there is not read; the key and IV come from this instance.
        /// </summary>
        public string Decrypt(string message, Encoding encoding)
        {
            _cipher.Init(false, _aesKeyParam);
            var buffer = Base64.FromBase64String(message);
            var messageDecrypt = _cipher.DoFinal(buffer.SubArray(IvLength, buffer.Length - IvLength));
            return encoding.GetString(messageDecrypt);
        }

        /// <summary>
        /// Throws ArgumentException unless the first 8 bytes equal SaltMarker; a message shorter
        /// than 8 bytes throws IndexOutOfRangeException first. It then decrypts everything after
        /// the 16-byte prefix.
        /// </summary>
        public string Decrypt(byte[] message, Encoding encoding)
        {
            for (int i = 0; i < SaltMarker.Length; i++)
            {
                if (message[i] != SaltMarker[i])
                {
                    throw new ArgumentException("Text corrupted");
                }
            }
            _cipher.Init(false, _aesKeyParam);
            var decryptMessage = _cipher.DoFinal(message.SubArray(IvLength, message.Length - IvLength));
            return encoding.GetString(decryptMessage);
        }
        /// <summary>
        /// Input bytes are widened one by one to characters and read as Base64 text. After
        /// decryption a length header is stripped, and the remaining UTF-8 text is narrowed back to
        /// bytes.
        /// </summary>
        public byte[] DecryptAttachment(byte[] attachmentsBody) /// приходит в виде uint8
        {
            _cipher.Init(false, _aesKeyParam);
            var buffer = Base64.FromBase64String(uintToString(attachmentsBody));
            var messageDecrypt = _cipher.DoFinal(buffer.SubArray(IvLength, buffer.Length - IvLength));//декодируем и удаляем iv сообщение
                                                                                                       //проверка был ли размер сообщения отображен сначала
            int size = 0;
            //Если в первом байте 0xc2 и последний байт 0x00 -до 8 байт - прочитать размер одного байта -10
            //добавить к размеру 1 и мы получаем начало для посл файла
            if (messageDecrypt[0] == 0xc2 && messageDecrypt[7] == 0)
            {
                // Example: a header C2 14 ... 00 gives 0x14 + 9 = 29 bytes skipped.
                size = messageDecrypt[1] + 9;
            }
            //Если в первом байте 0xc3 и последний байт 0x00 -до 8 байт - прочитать размер одного байта -74 и прибавить к нему 64 и еще 9
            else if (messageDecrypt[0] == 0xc3 && messageDecrypt[7] == 0)
            {
                // Example: a header starting C3 14 and ending in 00 gives 20 + 73 = 93 bytes
                // skipped.
                size = messageDecrypt[1] + 9 + 64;
            }
            else
            {
                // Otherwise the first 8 bytes are read little-endian. For example, 10 01 00 ... 00
                // gives 272, so 280 bytes are skipped.
                size = byteArrayToLong(messageDecrypt.SubArray(0, 8)) + 8; // + 8 так как размер в самом начале в сообщении либо в вложении если размер больше 65к
            }
            var msgBody = messageDecrypt.SubArray(size, messageDecrypt.Length - size);

            // Each decoded character keeps only its low byte, so U+00E9 becomes 0xE9, and
            // characters above U+00FF keep just their low 8 bits.
            byte[] returnArr = uintFromString(Encoding.UTF8.GetString(msgBody));
            return returnArr;
        }
        /// <summary>
        /// Inverse of uintToString for characters up to U+00FF.
        /// </summary>
        private byte[] uintFromString(string str)
        {
            byte[] returnArr = new byte[str.Length];
            char[] chArr = str.ToCharArray();
            for (int i = 0; i < str.Length; i++)
            {
                returnArr[i] = (byte)chArr[i];
            }
            return returnArr;
        }
        private string uintToString(byte[] arr)//для дешифровки соообщений из базы
        {
            // Maps each byte 0-255 to the character with the same code, so Base64 bytes become
            // Base64 text.
            char[] c = Array.ConvertAll(arr, ch => (char)ch);
            string msg = new string(c);
            return msg;
        }
        /// <summary>
        /// The loop starts at the last byte, so byteArray[0] ends up least significant. In the
        /// default unchecked context, values past int.MaxValue wrap around.
        /// </summary>
        private int byteArrayToLong(byte[] byteArray)
        {
            int returnInt = 0;
            for (int i = byteArray.Length - 1; i >= 0; i--)
            {
                returnInt = (returnInt * 256) + byteArray[i];

            }
            return returnInt;
        }
        
        /// <summary>
        /// Carries the 32-byte key and the 16-byte IV out of GenerateKeyAndIv.
        /// </summary>
        private class KeyAndIvGenerationResult
        {
            public byte[] Key { get; set; }
            public byte[] IV { get; set; }
        }

    }
}
