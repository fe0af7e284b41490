/*
 * Keeps one date under a registry location whose path and value name are stored as Base64 of
 * UTF-16 text and decoded on each access. The date is written as en-US text encrypted with DES
 * through CryptoProvider, and any failure on reading gives DateTime.MinValue.
 */
using System;
using System.Globalization;
using System.Text;
using Cyrevik.Common;
using Microsoft.Win32;
using System.Security.Cryptography;

namespace PPSPrint
{
    static class RegistryPrivateData
    {
        const string exAppKey = "UwBPAEYAVWOGIFRHYaKMNOgRNAH9BZWACFMzFGIQTLDhAJSVBvGdPWLIiGPvGMZUxvYjDTGDPTXcUIVLlnGbEG1REMEpNFWISBNrLNFHcxGhGV6TaFFsDUHJDDKyQXlTLyVbBLQXdfNoAWRLLKIpZSqDdoV1GZUAXlUcKYGRFNQiGTKPrKV=";
        const string exValue = "RwBhAHQAZQB3AGEAeQA=";

        public static string ExAppKey
        {
            get { return UnicodeEncoding.Unicode.GetString(Convert.FromBase64String(RegistryPrivateData.exAppKey)); }
        }
        public static string ExValueName
        {
            get { return UnicodeEncoding.Unicode.GetString(Convert.FromBase64String(RegistryPrivateData.exValue)); }
        }
        public static DateTime ExValue
        {
            get
            {
                DateTime result = DateTime.MinValue;
                try
                {
                    // Every exception is swallowed, so a missing key or value, non-string data, a
                    // failed decryption or unparseable text all leave the result at
                    // DateTime.MinValue.
                    var key = Registry.LocalMachine.OpenSubKey(ExAppKey);
                    if (key != null)
                    {
                        object v = key.GetValue(ExValueName);
                        key.Close();
                        if (v != null)
                        {
                            var cryptor = new CryptoProvider(new DESCryptoServiceProvider(), exValue);
                            DateTime d;
                            if (DateTime.TryParse(cryptor.Decrypt((string)v), new CultureInfo("en-us"), DateTimeStyles.None, out d))
                            {
                                result = d;
                            }
                        }
                    }
                }
                catch { }
                return result;
            }
            set
            {
                // The DES passphrase is the Base64 constant itself, not its decoded text, so
                // getter and setter must both pass exValue; only the date part is stored, written
                // to both the 32-bit and 64-bit registry views.
                var cryptor = new CryptoProvider(new DESCryptoServiceProvider(), exValue);

                RegistryManager.SetValue(ExAppKey, ExValueName, cryptor.Encrypt(value.Date.ToString(new CultureInfo("en-us"))));
            }
        }
    }
}
