/*
 * Checks at startup that a registry-stored licence exists and is recent, throwing
 * InvalidLicenseException or LicenseExpiredException otherwise. VerifyLicense reads two registry
 * values with one retry. It passes the machine-wide byte value through Decrypt, parses the
 * month/day/year field at the end of the result and compares that date with today.
 */
using System;
using System.Threading;
using Torlalor.ServiceEngineering.NetworkCommunication;
using Microsoft.Win32;

namespace Torlalor.FaultViewer.FaultApplicationController
{
	internal class FVLicenseVerification
	{
		private const string regLicensePath= "Software\\Torlalor\\License";
		const string regDchPath = "SOFTWARE\\Torlalor\\Intelect\\INSITE\\6.0\\System\\GUI";
		const char primaryKey = '%' ;
		const Int16 expiryDays = 90;

		public void VerifyLicense()
		{	
			byte[] data = null;
			//retry is set to number of times we want to read from registry
			int retry = 2;
			int count = retry;
			// Two attempts at most. The first try takes count from 2 to 1 with no wait. After a
			// 10-second sleep the second takes it from 1 to 0, and a further failure finds count
			// at 0 and throws.
			while(count >= 0)
			{
				if(count <= 0)
				{
					//throw an exception
					throw new InvalidLicenseException("Invalid Registry Key");
				}
				if(count < retry)
				{
					Thread.Sleep(10000);
				}
				count--;

				try
				{
					object obj = (byte[]) Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regLicensePath).GetValue("License");
					data = (byte[]) Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regDchPath).GetValue("dch");	
				}
				catch(Exception e)
				{
					Utils.Log(LogCategory.ERROR_MINOR, e);
					// Any exception from either read, such as a missing subkey, is logged and
					// retried.
					continue;	
				}
				// Successfully read the registry
				break;
			}
			if(data == null)
			{
				throw new InvalidLicenseException("Invalid Registry Key");
			}

			bool licenseExpired = false;
			try
			{
				char[] encryptedData =  Decrypt(data);
				string value = new string ( encryptedData ) ;
				int yearName = value.LastIndexOf(",");
				// The date is whatever follows the last comma, split on slashes into month, day
				// and year. A wrong part count or a non-number falls into the catch and becomes
				// InvalidLicenseException.
				string yearValue = value.Substring(yearName+1,value.Length - yearName -1);
				string[] dateValue = yearValue.Split('/');
				DateTime storedDateInfo = new DateTime(Convert.ToInt32(dateValue[2],Thread.CurrentThread.CurrentCulture),Convert.ToInt32(dateValue[0],Thread.CurrentThread.CurrentCulture),Convert.ToInt32(dateValue[1],Thread.CurrentThread.CurrentCulture));
				TimeSpan deltaDays = DateTime.Today.Subtract(storedDateInfo);
				// The difference is absolute, so a stored date less than 90 days before or after
				// today passes: 89.9 days passes and 90.0 expires.
				if(Math.Abs(deltaDays.TotalDays) < expiryDays)
				{
					//license is fine
				}
				else
				{
					licenseExpired = true;
					throw new LicenseExpiredException("FaultViewer license has been expired");
				}
			}
			catch(Exception e)
			{
				Utils.Log(LogCategory.ERROR_MINOR, e);
				// The flag separates the expiry thrown above from parse failures, since both reach
				// this catch.
				if(licenseExpired)
				{
					throw new LicenseExpiredException("FaultViewer license has been expired");
				}
				else
				{			
					throw new InvalidLicenseException("Invalid license found for the Torlalor engineering or service tool");
				}
			}

		}

		/// <summary>
		/// Each byte is XORed with the low byte of primaryKey and widened to one char, so the
		/// output length equals the input length.
		/// </summary>
		private char[] Decrypt(byte[] registryData)
		{
			char[] t = new char[registryData.Length];    
			for(int i =0;i<registryData.Length;i++)
			{
				t[i] = (char) ((byte) registryData[i] ^ (byte) primaryKey);
			}
			return t;
		}
	}
}
