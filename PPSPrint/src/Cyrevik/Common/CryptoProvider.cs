/*
 * Wraps a caller-supplied symmetric algorithm with one fixed key and initialization vector,
 * turning byte arrays or strings into ciphertext and back. Keys come either as raw arrays, checked
 * against the algorithm's legal key and block sizes, or as a passphrase whose UTF-8 bytes are cut
 * or zero-padded to the nearest legal key length and to the block size. The string methods wrap
 * the byte methods in UTF-8 and Base64, so text encrypted by Encrypt(string) must be read back
 * with Decrypt(string) and the same key.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Cyrevik.Common
{
    public class CryptoProvider
    {
        private readonly SymmetricAlgorithm algorithm;
        private readonly byte[] rgbKey;
        private readonly byte[] rgbIV;

        /// <summary>
        /// Rejects arrays whose bit length the algorithm would not accept, so a bad key or IV fails
        /// here instead of on the first transform.
        /// </summary>
        public CryptoProvider(SymmetricAlgorithm algorithm, byte[] rgbKey, byte[] rgbIV)
        {
            if (algorithm == null)
            {
                throw new ArgumentNullException("algorithm");
            }
            if (rgbKey == null)
            {
                throw new ArgumentNullException("rgbKey");
            }
            if (rgbIV == null)
            {
                throw new ArgumentNullException("rgbIV");
            }        
            
            if (!IsKeySizeCorrect(algorithm, rgbKey))
            {
                throw new ArgumentException("Bad key size.", "rgbKey");
            }
            if (!IsIVSizeCorrect(algorithm, rgbIV))
            {
                throw new ArgumentException("Bad initialization vector size.", "rgbIV");
            }
            this.algorithm = algorithm;
            this.rgbKey = rgbKey;
            this.rgbIV = rgbIV;
        }

        /// <summary>
        /// Key and IV both come from the same passphrase bytes: the key length is the legal size
        /// closest to the passphrase's bit length, and the IV length is BlockSize, so no size check
        /// is run.
        /// </summary>
        public CryptoProvider(SymmetricAlgorithm algorithm, string key)
        {
            if (algorithm == null)
            {
                throw new ArgumentNullException("algorithm");
            }
            if (key == null)
            {
                throw new ArgumentNullException("Key");
            }
            byte[] keyInBytes = Encoding.UTF8.GetBytes(key);
            int keyLen = GetSuitableKeyLenght(algorithm.LegalKeySizes, keyInBytes.Length*8);
            rgbKey = PrepareBlock(keyLen, key);
            rgbIV = PrepareBlock(algorithm.BlockSize, key);

            this.algorithm = algorithm;

        }

        public byte[] Encrypt(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            // A new transform is made on each call from the stored key and IV, so every message
            // starts from the same IV.
            using (var encryptor = algorithm.CreateEncryptor(rgbKey, rgbIV))
            {
                return encryptor.TransformFinalBlock(data, 0, data.Length);
            }
        }

        public string Encrypt(string data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            return Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(data)));
        }

        public byte[] Decrypt(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            // Empty ciphertext gets an empty result without reaching the transform.
            if (data.Length == 0)
            {
                return new byte[0];
            }

            using (var decryptor = algorithm.CreateDecryptor(rgbKey, rgbIV))
            {
                return decryptor.TransformFinalBlock(data, 0, data.Length);
            }
        }

        public string Decrypt(string data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            if (string.IsNullOrEmpty(data))
            {
                return string.Empty;
            }
            return Encoding.UTF8.GetString(Decrypt(Convert.FromBase64String(data)));
        }

        #region Private Helpers

        private bool IsKeySizeCorrect(SymmetricAlgorithm algorithm, byte[] rgbKey)
        {
            int bitCount = rgbKey.Length*8;
            return CheckKeyLength(bitCount, algorithm.LegalKeySizes);
        }

        /// <summary>
        /// Accepts bitCount when a range contains it and, if SkipSize is nonzero, it lies a whole
        /// number of steps above MinSize; with 128 to 256 step 64, 192 passes and 160 fails because
        /// (160 - 128) % 64 is 32.
        /// </summary>
        private bool CheckKeyLength(int bitCount, KeySizes[] keySizes)
        {
            bool searching = true;
            foreach (KeySizes keySize in keySizes)
            {
                if (bitCount >= keySize.MinSize && bitCount <= keySize.MaxSize)
                {
                    if (keySize.SkipSize != 0)
                    {
                        if ((bitCount - keySize.MinSize) % keySize.SkipSize == 0)
                            searching = false;
                    }
                    else
                    {
                        searching = false;
                    }
                }
                if (!searching)
                {
                    break;
                }
            }
            return !searching;
        }

        private bool IsIVSizeCorrect(SymmetricAlgorithm algorithm, byte[] rgbIV)
        {
            int bitCount = rgbIV.Length * 8;
            return CheckKeyLength(bitCount, algorithm.LegalBlockSizes);
        }

        /// <summary>
        /// Copies as many UTF-8 key bytes as fit into a keyLen/8-byte block and leaves the rest
        /// zero; a 10-byte key with keyLen 128 gives the 10 bytes plus 6 zeros, and a longer key is
        /// cut off.
        /// </summary>
        private byte[] PrepareBlock(int keyLen, string key)
        {
            var result = new byte[keyLen / 8];
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = 0x00;
            }
            int len = Math.Min(result.Length, keyBytes.Length);
            for (int i = 0; i < len; i++)
            {
                result[i] = keyBytes[i];
            }
            return result;
        }

        /// <summary>
        /// Tries every size each range allows and keeps the one nearest keyLen; the strict
        /// comparison keeps the earlier candidate on a tie. With 128 to 256 step 64, an 80-bit key
        /// gives 128, and 160 bits ties 128 and 192 and also gives 128.
        /// </summary>
        private int GetSuitableKeyLenght(KeySizes[] keySizes, int keyLen)
        {
            int result = keyLen;
            int minimalDif = int.MaxValue;
            foreach (KeySizes size in keySizes)
            {
                for (int i = size.MinSize; i <= size.MaxSize;)
                {
                    if (Math.Abs(i - keyLen) < minimalDif)
                    {
                        minimalDif = Math.Abs(i - keyLen);
                        result = i;
                    }
                    if (size.SkipSize == 0)
                    {
                        break;
                    }
                    else
                    {
                        i += size.SkipSize;
                    }
                }
            }
            return result;
        }


        #endregion
    }
}
