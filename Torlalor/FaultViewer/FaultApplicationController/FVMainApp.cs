/*
 * Starts the application with one instance per user data path. It makes sure a config file exists,
 * sets the locale from it, opens the log and verifies the licence before running the main window.
 * Each failure type is logged and reported in a localized message box. The finally block closes
 * the logger and exits on every path past the instance check.
 */
using System;
using System.Windows.Forms;
using Torlalor.FaultViewer;
using Xceed.Grid;
using System.Drawing.Drawing2D ;
using System.Resources;
using System.IO;
using System.Threading;
using System.Reflection ;
using Torlalor.ServiceEngineering.NetworkCommunication;
using System.Configuration;
using Torlalor.FaultViewer.LocaleService;



namespace Torlalor.FaultViewer.FaultApplicationController
{
	internal static class FVMainApp
	{
		static Mutex mutex;
		static bool configFileExisted=true;
		[STAThread]
		static void Main()
		{   
			bool createdNew = false ;
			// Backslashes are replaced because a mutex name may only use one in a Global\ or
			// Local\ prefix. A second instance finds createdNew false and returns before any
			// logging starts.
			string appName = Application.UserAppDataPath.Replace("\\","_") ;
			mutex = new Mutex(true, appName,out createdNew );
			if (!createdNew)
			{
				return ;
			}
            Xceed.Grid.Licenser.LicenseKey = "XCEED-GRID-LICENSE-KEY";

			string currentCulture ="";
			// A missing file is written from resource defaults, and RefreshSection makes
			// AppSettings reread it. The form later learns of this through ConfigFileExisted.
			if(!File.Exists(getConfigFilePath()))
			{

				createConfigFile();
				configFileExisted = false;
				ConfigurationManager.RefreshSection("appSettings");
			}
			try
			{								
				currentCulture = ConfigurationManager.AppSettings.Get(AppConfigConstants.FVCulture.ToString());
				// An absent or empty culture setting falls back to en-US. Only the first
				// GetInstance call creates the manager, so this choice fixes the culture for the
				// whole run.
				if(currentCulture == null || currentCulture.Length == 0)
				{
					LocaleManager.GetInstance("en-US");
				}
				else
				{
					LocaleManager.GetInstance(currentCulture);
				}

				Utils.OpenLogger () ;
				FVLicenseVerification license = new FVLicenseVerification();
				license.VerifyLicense();
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
				FaultViewerUI faultViewer = new FaultViewerUI();
				faultViewer.ConfigFileExisted = configFileExisted;
				Application.Run(faultViewer);
			}
			catch (InvalidLicenseException invaildLicenseException)
			{
				Utils.Log(LogCategory.ERROR_MINOR, invaildLicenseException);
				MessageBox.Show(LocaleManager.GetString(ResourceKey.FvInvalidLicense),LocaleManager.GetString(ResourceKey.FvApplicationName), MessageBoxButtons.OK, MessageBoxIcon.Error);		
			}
			catch (LicenseExpiredException licenseExpiredException)
			{
				Utils.Log(LogCategory.ERROR_MINOR, licenseExpiredException);
				MessageBox.Show(LocaleManager.GetString(ResourceKey.FvLicenseExpire), LocaleManager.GetString(ResourceKey.FvApplicationName), MessageBoxButtons.OK, MessageBoxIcon.Error);		
			}		
			catch(ConfigurationErrorsException)
			{
				// Also reached when the configured culture name is invalid, because the
				// LocaleManager constructor turns that into this exception without creating an
				// instance. The defaults are rewritten, and the en-US call below then succeeds.
				createConfigFile();
				LocaleManager.GetInstance("en-US");
				MessageBox.Show(LocaleManager.GetString(ResourceKey.FvAppConfigCorrupted), LocaleManager.GetString(ResourceKey.FvApplicationName), MessageBoxButtons.OK, MessageBoxIcon.Error);		
			}
			catch(Exception unknownException)
			{
				LocaleManager.GetInstance("en-US");
				Utils.Log(LogCategory.ERROR_MINOR, unknownException);
				MessageBox.Show(LocaleManager.GetString(ResourceKey.ErrReadUnknownNoProtocol),LocaleManager.GetString(ResourceKey.FvApplicationName), MessageBoxButtons.OK, MessageBoxIcon.Error);		
			}
			finally
			{
				Utils.CloseLogger () ;
				Application.Exit () ;
			}

			// Keeps the mutex referenced until the message loop has ended, so the collector cannot
			// release it and let a second instance start.
			GC.KeepAlive(mutex) ;
		}
		private static string getConfigFilePath()
		{
			return (Assembly.GetExecutingAssembly().Location + ".config");
		}
		private static void createConfigFile()
		{
			ResourceManager rm = new ResourceManager("Torlalor.FaultViewer.ResourceTable",Assembly.GetExecutingAssembly());
			string config = (string) rm.GetObject("DefaultConnectionSettings");
			File.WriteAllText(getConfigFilePath(),config);
		}
	}
}
