using System;
using Microsoft.Win32;
using Cyrevik.Common;
using System.Globalization;
using System.Security.Cryptography;

namespace PPSPrint
{
	internal static class RegistryPrivateData
	{
		// don't touch this values 
        // this is part of registry trial informations 
		private const string exAppKey = "";
		private const string exValue = "";
		
		public static string ExAppKey
		{
			get 
			{ 
				return System.Text.Encoding.Unicode.GetString(Convert.FromBase64String(exAppKey)); 
			}
		}

		public static string ExValueName
		{
			get
			{
				return System.Text.Encoding.Unicode.GetString(Convert.FromBase64String(exValue)); 
			}
		}

		public static DateTime ExValue
		{
			get
			{
				DateTime dateValue = DateTime.MinValue;
				// read data
				try
				{
					// open trial key
					RegistryKey trialKey = Registry.LocalMachine.OpenSubKey(ExAppKey );
					if (trialKey != null)
					{
						// get trial data
						object data = 
							trialKey.GetValue(ExValueName);

						// close opened key
						trialKey.Close();

						// if there is no info on registry
						// or if there is some data without registered key
						// that means that we don't have data
						if (data != null)
						{
							// initialize value and decrypt
							CryptoProvider cp = new CryptoProvider(new DESCryptoServiceProvider(), exValue);

							DateTime value;
							if (DateTime.TryParse(
								cp.Decrypt((string)data), 
								new CultureInfo("en-us", true).DateTimeFormat, DateTimeStyles.None,
								out value
								))
							{
								dateValue = value;
							}
						}
					}
				}
				catch 
				{
				}

				return dateValue;
			}

			set
			{
				// open trial key
				RegistryKey trialKey = Registry.LocalMachine.CreateSubKey(ExAppKey);
				if (trialKey != null)
				{
					// trial is started only of no data is on registry
					// if there is some data it won't be overwritten
					if ( trialKey.GetValue(ExValueName) == null )
					{
						// initialize value and encrypt
						CryptoProvider cp = new CryptoProvider(new DESCryptoServiceProvider(), exValue);

						// set new encrypted value
						trialKey.SetValue(
							ExValueName,
							cp.Encrypt( value.Date.ToString( new CultureInfo("en-us", true).DateTimeFormat)));
					}

					// close opened key
					trialKey.Close();
				}
			}
		}
	}

	internal static class RegistryData
	{
		public const string appKey = @"SOFTWARE\Extended Results\PerformancePoint Dashboard Print WebPart";
		public const string appHostsKey = @"SOFTWARE\Extended Results\PerformancePoint Dashboard Print WebPart\Hosts";

	}
}
