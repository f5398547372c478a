/*
 * Supplies localized strings from the embedded ResourceTable for the culture chosen at the first
 * GetInstance call. Each lookup builds its key by joining a fixed prefix to a decimal id and goes
 * through the private GetString. That method never returns null: missing keys and lookup errors
 * give an empty string. Several lookups then replace an empty or out-of-range result with a
 * generic unknown text.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Threading;
using Torlalor.ServiceEngineering.NetworkCommunication;

namespace Torlalor.FaultViewer.LocaleService
{
	public sealed class LocaleManager
	{
		private static LocaleManager localeManager;
		private static CultureInfo CurrentCultureInfo;
		private static ResourceManager ResourceTable;
		private static int[] J1939MostDevices = new int[] {0, 2, 3, 11, 15, 23, 28, 29, 51};
		private static int[] J1708MostDevices = new int[] {128, 130, 136, 140, 141, 159, 160, 166, 167, 173, 219};

		public static LocaleManager GetInstance(string currentCulture)
		{
			if (localeManager == null)
			{
				localeManager = new LocaleManager(currentCulture);
			}
			return localeManager;
		}

		/// <summary>
		/// Also sets the calling thread's UI culture. A bad culture name surfaces as
		/// ConfigurationErrorsException, which FVMainApp treats as a corrupt config file.
		/// </summary>
		private LocaleManager(string CurrentCulture)
		{
			try
			{
				Thread.CurrentThread.CurrentUICulture = new CultureInfo(CurrentCulture);
				CurrentCultureInfo = CultureInfo.CurrentUICulture;
				ResourceTable = new ResourceManager("Torlalor.FaultViewer.ResourceTable", Assembly.GetExecutingAssembly());
			}
			catch (ArgumentException)
			{
				throw new ConfigurationErrorsException();
			}
		}

		/// <summary>
		/// If GetInstance was never called, the null ResourceTable throws inside the try, so the
		/// result is still an empty string after the key is logged.
		/// </summary>
		private static string GetString(string id)
		{
			try
			{
				string text = ResourceTable.GetString(id, CurrentCultureInfo);
				return text == null ? "" : text;
			}
			catch (Exception e)
			{
				Utils.Log(LogCategory.WARNING, e);
				Utils.Log(LogCategory.WARNING, "Invalid Key \"{0}\" ", id);
			}
			return "";
		}

		public static string GetString(ResourceKey key)
		{
			// The enum member's name is used as the resource key.
			return GetString(key.ToString());
		}

		public static string GetAddressName(uint id)
		{
			string name = GetString("Address" + Convert.ToString(id, Thread.CurrentThread.CurrentCulture));
			// Example: id 0 looks up Address0, and an empty result becomes the FvUnknownAddress
			// text.
			if (name == null || name.Length == 0)
			{
				return GetString(ResourceKey.FvUnknownAddress);
			}
			return name;
		}

		public static string GetMIDDescription(uint id)
		{
			string description = GetString("Mid" + Convert.ToString(id, Thread.CurrentThread.CurrentCulture));
			if (description == null || description.Length == 0)
			{
				return GetString(ResourceKey.FvUnknownAddress);
			}
			return description;
		}

		public static string GetSPNDescription(uint id)
		{
			// There is no fallback here: an unknown SPN yields an empty string.
			return GetString("Spn" + Convert.ToString(id, Thread.CurrentThread.CurrentCulture));
		}

		public static string GetJ1939FMIDescription(uint id)
		{
			// Ids above 31 skip the lookup and return the unknown-FMI text. Ids 0 to 31 map to
			// J1939Fmi0 through J1939Fmi31.
			int maxFmi = 31;
			if (id > maxFmi)
			{
				return GetString(ResourceKey.FvUnknownFmi);
			}
			return GetString("J1939Fmi" + Convert.ToString(id, Thread.CurrentThread.CurrentCulture));
		}

		public static string Get1708FMIDescription(uint id)
		{
			// Same scheme with a range of 0 to 15 and keys J1708Fmi0 through J1708Fmi15.
			int maxFmi = 15;
			if (id > maxFmi)
			{
				return GetString(ResourceKey.FvUnknownFmi);
			}
			return GetString("J1708Fmi" + Convert.ToString(id, Thread.CurrentThread.CurrentCulture));
		}

		public static string GetPIDDescription(uint id)
		{
			// Ids 261-361, 386-404, 452-497 and anything above 511 return the unknown-parameter
			// text without a lookup. For example, 300 does, while 100 looks up Pid100.
			if ((id > 260 && id < 362) || (id > 385 && id < 405) || (id > 451 && id < 498) || id > 511)
			{
				return GetString(ResourceKey.FvUnknownParameter);
			}
			return GetString("Pid" + Convert.ToString(id, Thread.CurrentThread.CurrentCulture));
		}

		public static string GetSIDDescription(uint mid, uint sid)
		{
			string prefix = "";
			// The MID chooses which SID table is used, and unlisted MIDs fall to CommonSid. For
			// example, mid 130 with sid 5 looks up TransmissionSid5.
			switch (mid)
			{
				case 128:
				case 175:
				case 183:
				case 184:
				case 185:
				case 186:
					prefix = "EngineSid";
					break;
				case 130:
					prefix = "TransmissionSid";
					break;
				case 136:
				case 137:
				case 138:
				case 139:
				case 246:
				case 247:
					prefix = "BrakeSid";
					break;
				case 140:
				case 234:
					prefix = "InstrumentPanelSid";
					break;
				case 142:
					prefix = "VmsSid";
					break;
				case 143:
					prefix = "FuelSystemSid";
					break;
				case 146:
				case 200:
					prefix = "CabClimateControlSid";
					break;
				case 150:
				case 151:
				case 152:
				case 153:
					prefix = "SuspensionSid";
					break;
				case 162:
				case 191:
					prefix = "VehicleNavigationSid";
					break;
				case 163:
					prefix = "VehicleSecuritySid";
					break;
				case 166:
				case 167:
				case 168:
				case 169:
					prefix = "TireSid";
					break;
				case 177:
					prefix = "ParticulateTrapSystemSid";
					break;
				case 178:
					prefix = "VehicleSensorsToDataConverterSid";
					break;
				case 190:
					prefix = "RefrigerantManagementSystemsSid";
					break;
				case 217:
				case 218:
					prefix = "TractorBridgeSid";
					break;
				case 219:
					prefix = "CollisionAvoidanceRadarSid";
					break;
				case 222:
					prefix = "DrivelineRetarderSid";
					break;
				case 232:
					prefix = "SafetyRestraintSystemSid";
					break;
				case 248:
					prefix = "ForwardRoadImageProcessorSid";
					break;
				default:
					prefix = "CommonSid";
					break;
			}
			return GetString(prefix + Convert.ToString(sid, Thread.CurrentThread.CurrentCulture));
		}
	}
}
