// STAND-IN: replaces the maker's native PCL (J1939 connection) and PFC (fault component) libraries,
// which are not available here. The J1939 ECUs come from %windir%\vehicle.ini (see the README);
// the "native" objects are unmanaged structs reached through pointers, as the wrappers expect.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace PCLConnectionWrapper
{
    public enum PCLWrapperErrorCodes_t
    {
        PCL_ERROR_SET_ACCEPT_HEADER = 0x093,
        PCL_ERROR_SET_FILTER = 0x09F,
        PCL_DETECT_DEVICE_TIMEOUT = 0x201,
        PCL_REQUEST_CONNECT_TIMEOUT,
        PCL_REQUEST_RESPONSE_TIMEOUT,
        PCL_SCAN_DEVICE_TIMEOUT,
        PCL_REQUEST_DENIED,
        PCL_UNSUCCESS_CONNECTION_LOST,
    }

    public class PCLWrapperException : Exception
    {
        private readonly int errorCode;
        public PCLWrapperException(PCLWrapperErrorCodes_t errorCode) : base(errorCode.ToString()) { this.errorCode = (int)errorCode; }
        public int getErrorCode() { return errorCode; }
    }

    /// <summary>The vehicle file, read anew each time a connection opens.</summary>
    public static class Vehicle
    {
        public static string FilePath
        {
            get { return Path.Combine(Environment.GetEnvironmentVariable("windir") ?? ".", "vehicle.ini"); }
        }

        public static Dictionary<string, Dictionary<string, string>> Read()
        {
            var sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, string> current = null;
            foreach (string raw in File.ReadAllLines(FilePath))
            {
                string line = raw.Split(';')[0].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                    sections[line.Substring(1, line.Length - 2).Trim()] = current = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                else if (current != null && line.Contains("="))
                    current[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
            }
            return sections;
        }

        public static string Get(string section, string key)
        {
            Dictionary<string, string> values;
            string value;
            return Read().TryGetValue(section, out values) && values.TryGetValue(key, out value) ? value : "";
        }

        public static int AdapterDeviceId { get { return int.Parse(Get("Adapter", "DeviceID")); } }

        public static List<int> J1939Devices
        {
            get { return Get("J1939", "Devices").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => int.Parse(s.Trim())).ToList(); }
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int open(string path, int flags, int mode);

        [DllImport("libc", SetLastError = true)]
        private static extern int close(int fd);

        [DllImport("libc", SetLastError = true)]
        private static extern int flock(int fd, int operation);

        [DllImport("libc", SetLastError = true)]
        private static extern int rename(string oldPath, string newPath);

        /// <summary>
        /// Rewrites one key of one section, keeping every other line. Writers (this and the RP1210
        /// adapter stand-in) take vehicle.ini.lock and replace the file whole.
        /// </summary>
        public static void Set(string section, string key, string value)
        {
            // Linux's O_CREAT | O_RDWR, and LOCK_EX; closing the descriptor releases the lock.
            int lockFile = open(FilePath + ".lock", 0x42, Convert.ToInt32("644", 8));
            try
            {
                flock(lockFile, 2);
                File.WriteAllLines(FilePath + ".new", Replace(File.ReadAllLines(FilePath).ToList(), section, key, value));
                rename(FilePath + ".new", FilePath);
            }
            finally
            {
                close(lockFile);
            }
        }

        private static List<string> Replace(List<string> lines, string section, string key, string value)
        {
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Split(';')[0].Trim();
                if (line.StartsWith("["))
                    inSection = string.Equals(line.Trim('[', ']').Trim(), section, StringComparison.OrdinalIgnoreCase);
                else if (inSection && line.Contains("=") && string.Equals(line.Substring(0, line.IndexOf('=')).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    lines[i] = key + "=" + value;
            }
            return lines;
        }
    }

    public class J1939DeviceInfo
    {
        private readonly string make, model, serialNumber;
        private readonly IntPtr connection;
        internal J1939DeviceInfo(string make, string model, string serialNumber, IntPtr connection)
        {
            this.make = make; this.model = model; this.serialNumber = serialNumber; this.connection = connection;
        }
        public string GetMake() { return make; }
        public string GetModel() { return model; }
        public string GetSerialNumber() { return serialNumber; }
        public IntPtr GetPCLConnection() { return connection; }
    }

    public class J1939DeviceDetector
    {
        public void Load() { }

        public List<int> DetectDevice(int deviceId, string driverPrefix, int timeoutMs)
        {
            if (deviceId != Vehicle.AdapterDeviceId)
                throw new PCLWrapperException(PCLWrapperErrorCodes_t.PCL_DETECT_DEVICE_TIMEOUT);
            // A scan listens a while for the ECUs' address claims.
            System.Threading.Thread.Sleep(Math.Min(timeoutMs, 1000));
            List<int> devices = Vehicle.J1939Devices;
            if (devices.Count == 0)
                throw new PCLWrapperException(PCLWrapperErrorCodes_t.PCL_SCAN_DEVICE_TIMEOUT);
            return devices;
        }

        public unsafe J1939DeviceInfo GetDeviceInfo(int ecuAddress, int deviceId, string driverPrefix, int readTimeoutMs, int retryCount)
        {
            if (deviceId != Vehicle.AdapterDeviceId)
                throw new PCLWrapperException(PCLWrapperErrorCodes_t.PCL_DETECT_DEVICE_TIMEOUT);
            if (!Vehicle.J1939Devices.Contains(ecuAddress))
                throw new PCLWrapperException(PCLWrapperErrorCodes_t.PCL_REQUEST_RESPONSE_TIMEOUT);
            var connection = (pcl.PCLConnection*)Marshal.AllocHGlobal(sizeof(pcl.PCLConnection));
            connection->EcuAddress = ecuAddress;
            string section = "J1939 " + ecuAddress;
            return new J1939DeviceInfo(Vehicle.Get(section, "Make"), Vehicle.Get(section, "Model"), Vehicle.Get(section, "Serial"), (IntPtr)connection);
        }

        public void ClosePCLConnection(IntPtr connection)
        {
            Marshal.FreeHGlobal(connection);
        }

        public void DisposeDeviceDetector() { }
    }
}

namespace pcl
{
    public struct PCLConnection
    {
        public int EcuAddress;
    }
}

namespace pfc
{
    /// <summary>Result codes of the fault component; FaultComponentWrapper.FCErrorCodes_t names them.</summary>
    public static class PFCResult
    {
        public const int Ok = 0, SpeedDetected = 0x306;
    }

    public unsafe struct IPFCFault
    {
        public int Source, FailureMode, OccurrenceCount, Active, Blocked;
        public int GetSource() { return Source; }
        public void SetSource(int source) { Source = source; }
        public int GetFailureMode() { return FailureMode; }
        public void SetFailureMode(int failureMode) { FailureMode = failureMode; }
        public int GetOccurenceCount() { return OccurrenceCount; }
        public bool IsActive() { return Active != 0; }
    }

    public unsafe struct IPFCFaultList
    {
        private IPFCFault** faults;
        private int count, capacity;

        public int GetFaultCount() { return count; }
        public IPFCFault* GetFault(int index)
        {
            if (index < 0 || index >= count) throw new IndexOutOfRangeException();
            return faults[index];
        }
        public IPFCFault* AddFault()
        {
            if (count == capacity)
            {
                capacity = capacity * 2 + 4;
                IntPtr size = (IntPtr)(capacity * sizeof(IPFCFault*));
                faults = (IPFCFault**)(faults == null ? Marshal.AllocHGlobal(size) : Marshal.ReAllocHGlobal((IntPtr)faults, size));
            }
            var fault = (IPFCFault*)Marshal.AllocHGlobal(sizeof(IPFCFault));
            *fault = new IPFCFault();
            faults[count++] = fault;
            return fault;
        }
        public int RemoveFault(IPFCFault* fault)
        {
            for (int i = 0; i < count; i++)
                if (faults[i] == fault)
                {
                    for (int j = i; j < count - 1; j++) faults[j] = faults[j + 1];
                    count--;
                    Marshal.FreeHGlobal((IntPtr)fault);
                    break;
                }
            return count;
        }
    }

    public unsafe struct IPFCFaultInfo
    {
        private IPFCFaultList* faultList;
        private fixed int lamps[4];

        internal static IPFCFaultInfo* Create()
        {
            var info = (IPFCFaultInfo*)Marshal.AllocHGlobal(sizeof(IPFCFaultInfo));
            *info = new IPFCFaultInfo();
            info->faultList = (IPFCFaultList*)Marshal.AllocHGlobal(sizeof(IPFCFaultList));
            *info->faultList = new IPFCFaultList();
            return info;
        }
        public IPFCFaultList* GetFaultList() { return faultList; }
        /// <param name="lampType">0 AWL, 1 MIL, 2 PL, 3 RSL</param>
        /// <returns>0 off, 1 on</returns>
        public int GetLampStatus(int lampType) { return lamps[lampType]; }
        internal void SetLampStatus(int lampType, int status) { lamps[lampType] = status; }
    }

    /// <summary>Fault services on one PCL connection (one ECU).</summary>
    public unsafe struct IPFCFaultServices
    {
        private static readonly string[] LampNames = { "AWL", "MIL", "PL", "RSL" };
        private int ecuAddress;
        private int monitoring;

        public static IPFCFaultServices* Create(pcl.PCLConnection* connection)
        {
            var services = (IPFCFaultServices*)Marshal.AllocHGlobal(sizeof(IPFCFaultServices));
            *services = new IPFCFaultServices();
            services->ecuAddress = connection->EcuAddress;
            return services;
        }

        public static void Destroy(IPFCFaultServices* services)
        {
            Marshal.FreeHGlobal((IntPtr)services);
        }

        private string Section { get { return "J1939 " + ecuAddress; } }

        public IPFCFaultInfo* RetrieveFaultsInfo(int timeOutMsec, int retryCount)
        {
            IPFCFaultInfo* info = IPFCFaultInfo.Create();
            AddFaults(info->GetFaultList(), Vehicle(Section, "Active"), 1);
            AddFaults(info->GetFaultList(), Vehicle(Section, "Inactive"), 0);
            string[] lit = Vehicle(Section, "Lamps").Split(',').Select(s => s.Trim()).ToArray();
            for (int lamp = 0; lamp < LampNames.Length; lamp++)
                info->SetLampStatus(lamp, lit.Contains(LampNames[lamp], StringComparer.OrdinalIgnoreCase) ? 1 : 0);
            return info;
        }

        private void AddFaults(IPFCFaultList* list, string faults, int active)
        {
            foreach (string item in faults.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = item.Trim().Split(':');
                IPFCFault* fault = list->AddFault();
                fault->Source = int.Parse(parts[0]);
                fault->FailureMode = int.Parse(parts[1]);
                fault->OccurrenceCount = int.Parse(parts[2]);
                fault->Active = active;
            }
        }

        public void StartFaultStatusMonitoring() { monitoring = 1; }
        public void StopFaultStatusMonitoring() { monitoring = 0; }

        public void SetBlockedFaults(IPFCFaultInfo* faults, int blocked)
        {
            IPFCFaultList* list = faults->GetFaultList();
            for (int i = 0; i < list->GetFaultCount(); i++) list->GetFault(i)->Blocked = blocked;
        }

        /// <returns>a PFCResult code</returns>
        public int ResetAllFaults(int resetType)
        {
            if (EngineRuns) return PFCResult.SpeedDetected;
            PCLConnectionWrapper.Vehicle.Set(Section, "Active", "");
            PCLConnectionWrapper.Vehicle.Set(Section, "Inactive", "");
            return PFCResult.Ok;
        }

        /// <returns>a PFCResult code</returns>
        public int ResetAllInactiveFaults()
        {
            if (EngineRuns) return PFCResult.SpeedDetected;
            PCLConnectionWrapper.Vehicle.Set(Section, "Inactive", "");
            return PFCResult.Ok;
        }

        private bool EngineRuns
        {
            get { string speed = Vehicle(Section, "EngineSpeed"); return speed != "" && int.Parse(speed) != 0; }
        }

        private static string Vehicle(string section, string key) { return PCLConnectionWrapper.Vehicle.Get(section, key); }
    }
}
