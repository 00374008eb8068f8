// Replaces BelsaTra.Utils.MachineConfiguration of the maker's BelsaTra.Utils library: facts about the machine
// (RAM, CPU, virtual machine). Read through WMI on Windows and from /proc and /sys elsewhere;
// 0 / "" / false when a fact cannot be read.
using System;
using System.IO;
using System.Linq;
using System.Management;

namespace BelsaTra.Utils
{
    public static class MachineConfiguration
    {
        private static bool IsWindows
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        private static string Wmi(string wmiClass, string property)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT " + property + " FROM " + wmiClass))
                {
                    foreach (ManagementObject mo in searcher.Get())
                    {
                        object v = mo[property];
                        if (v != null)
                            return v.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance().WriteLog(LogLevels.logWARN, "MachineConfiguration: WMI " + wmiClass + "." + property + " failed: " + ex.Message);
            }
            return null;
        }

        private static string ProcLine(string file, string prefix)
        {
            try
            {
                if (!File.Exists(file))
                    return null;
                var line = File.ReadLines(file).FirstOrDefault(l => l.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
                if (line == null)
                    return null;
                int colon = line.IndexOf(':');
                return colon >= 0 ? line.Substring(colon + 1).Trim() : line.Trim();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Installed physical memory in bytes (0 when unknown).</summary>
        public static long GetPhysicalRamBytes()
        {
            long bytes;
            if (IsWindows)
            {
                if (long.TryParse(Wmi("Win32_ComputerSystem", "TotalPhysicalMemory"), out bytes))
                    return bytes;
                return 0;
            }
            string mem = ProcLine("/proc/meminfo", "MemTotal");
            if (mem != null)
            {
                string kb = new string(mem.TakeWhile(char.IsDigit).ToArray());
                if (long.TryParse(kb, out bytes))
                    return bytes * 1024;
            }
            return 0;
        }

        /// <summary>The maximal clock speed of the CPU in MHz (0 when unknown).</summary>
        public static uint getCpuMaxClockSpeed()
        {
            uint mhz;
            if (IsWindows)
                return uint.TryParse(Wmi("Win32_Processor", "MaxClockSpeed"), out mhz) ? mhz : 0;
            try
            {
                const string maxFreq = "/sys/devices/system/cpu/cpu0/cpufreq/cpuinfo_max_freq";
                if (File.Exists(maxFreq))
                {
                    ulong khz;
                    if (ulong.TryParse(File.ReadAllText(maxFreq).Trim(), out khz))
                        return (uint)(khz / 1000);
                }
            }
            catch (Exception) { }
            double d;
            string cpuMhz = ProcLine("/proc/cpuinfo", "cpu MHz");
            if (cpuMhz != null && double.TryParse(cpuMhz, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d))
                return (uint)Math.Round(d);
            return 0;
        }

        /// <summary>The name of the CPU ("" when unknown).</summary>
        public static string getCpuName()
        {
            string name = IsWindows ? Wmi("Win32_Processor", "Name") : ProcLine("/proc/cpuinfo", "model name");
            return (name ?? string.Empty).Trim();
        }

        /// <summary>True when the program runs in a Parallels virtual machine.</summary>
        public static bool isRunningInParallels()
        {
            string vendor, model;
            if (IsWindows)
            {
                vendor = Wmi("Win32_ComputerSystem", "Manufacturer");
                model = Wmi("Win32_ComputerSystem", "Model");
            }
            else
            {
                vendor = ReadSys("/sys/class/dmi/id/sys_vendor");
                model = ReadSys("/sys/class/dmi/id/product_name");
            }
            return (vendor ?? string.Empty).IndexOf("Parallels", StringComparison.OrdinalIgnoreCase) >= 0
                || (model ?? string.Empty).IndexOf("Parallels", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static string ReadSys(string file)
        {
            try
            {
                return File.Exists(file) ? File.ReadAllText(file).Trim() : null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
