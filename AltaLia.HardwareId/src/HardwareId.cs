/*
 * Builds a machine fingerprint string from hardware and OS identifiers. On Windows the values come
 * from WMI and the registry, and on Linux from shell commands. The selected values are joined in
 * enum bit order, together with an optional caller string. The result is hashed with SHA-512, cut
 * to 16 bytes and formatted as an uppercase GUID. The OS is detected once in the constructor, and
 * each collector branches on it. A collector turns any failure into a fixed error string, but on
 * an unsupported OS it throws NotSupportedException.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Crypto.Digests;

namespace AltaLia.HardwareId
{
    /// <summary>
    /// Bit flags choosing which identifiers feed the ID; Default, All and System are aliases for
    /// the union of all five bits, value 31.
    /// </summary>
    [Flags]
    public enum DeviceType
    {
        /// <summary>
        /// Enum.GetValues returns members in ascending value order, so these bit values also fix
        /// the order in which readings are concatenated; changing them changes every generated ID.
        /// </summary>
        ProcessorId = 1 << 0,
        HDDSerial = 1 << 1,
        MotherBoardId = 1 << 2,
        RAMSerialNumber = 1 << 3,
        OsInstallationDate = 1 << 4,

        Default = ProcessorId | HDDSerial | MotherBoardId | RAMSerialNumber | OsInstallationDate,
        All = Default,
        System = Default
    }

    public class HardwareIdGenerator
    {
        private const string UnsupportedSystemExceptionMsg = "OS not supported";

        /// <summary>
        /// Matches the Win32_LogicalDisk DriveType value for a local disk.
        /// </summary>
        private const uint LocalDiscDriveType = 3;

        private bool _isWindows;
        private bool _isLinux;

        /// <summary>
        /// Every physical memory module contributes these properties in exactly this order, so
        /// reordering or editing the list changes the resulting ID.
        /// </summary>
        private readonly string[] _ramProperties = new[]
        {
            "Capacity",
            "DataWidth",
            "DeviceLocator",
            "Manufacturer",
            "MemoryType",
            "Model",
            "Name",
            "PartNumber",
            "PositionInRow",
            "SerialNumber",
            "SMBIOSMemoryType",
            "Speed",
            "Tag",
            "TotalWidth",
            "TypeDetail"
        };

        /// <summary>
        /// Platform checks run once here; every collector branches on these flags.
        /// </summary>
        public HardwareIdGenerator()
        {
            _isWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
            _isLinux = RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
        }

        public string GetHardwareId(DeviceType deviceType = DeviceType.Default, string additionalParameter = null)
        {
            var sb = new StringBuilder();

            // GetValues also yields the alias value 31 (possibly once per alias); it passes the
            // mask test when Default is requested, but no case matches it, so it appends nothing.
            foreach (DeviceType value in Enum.GetValues(typeof(DeviceType)))
            {
                if ((deviceType & value) == value)
                {
                    switch (value)
                    {
                        case DeviceType.ProcessorId:
                            sb.Append(GetProcessorId());
                            break;
                        case DeviceType.HDDSerial:
                            sb.Append(GetHDDSerialNo());
                            break;
                        case DeviceType.MotherBoardId:
                            sb.Append(GetMotherBoardId());
                            break;
                        case DeviceType.RAMSerialNumber:
                            sb.Append(GetRAMSerialNumber());
                            break;
                        case DeviceType.OsInstallationDate:
                            sb.Append(OsInstallationDate());
                            break;
                    }
                }
            }

            // The extra parameter is appended last, after all hardware readings, so the same
            // hardware with different parameters yields different IDs.
            if (!string.IsNullOrEmpty(additionalParameter))
            {
                sb.Append(additionalParameter);
            }

            return GetHardwareId(sb.ToString());
        }

        /// <summary>
        /// Also usable directly to hash any caller-supplied string into the same GUID format,
        /// bypassing hardware collection.
        /// </summary>
        public string GetHardwareId(string parameter)
        {
            var sha512Hash = GetSha512(parameter);
            // Guid(byte[]) requires exactly 16 bytes, which ShortHash guarantees for a 64-byte
            // SHA-512 digest.
            var guid = new Guid(ShortHash(sha512Hash));
            // Default "D" format gives 32 hex digits in 8-4-4-4-12 groups, uppercased here so
            // comparisons need no case folding.
            return guid.ToString().ToUpperInvariant();
        }

        /// <summary>
        /// UTF-8 bytes are fed one at a time into BouncyCastle's SHA-512; the digest is always 64
        /// bytes.
        /// </summary>
        private byte[] GetSha512(string str)
        {
            var digest = new Sha512Digest();
            foreach (var singleByte in Encoding.UTF8.GetBytes(str))
            {
                digest.Update(singleByte);
            }
            var res = new byte[64];
            digest.DoFinal(res, 0);
            return res;
        }

        /// <summary>
        /// Keeps every fourth byte starting at index 3: i=3 fills slot 0, i=7 slot 1, and so on up
        /// to i=63 filling slot 15.
        /// </summary>
        private byte[] ShortHash(byte[] array)
        {
            var newArray = new byte[16];
            newArray[0] = array[0];
            for (int i = 1; i < array.Length; i++)
            {
                if ((i + 1) % 4 == 0)
                {
                    newArray[((i + 1) / 4) - 1] = array[i];
                }
            }
            return newArray;
        }

        private string GetProcessorId()
        {
            try
            {
                if (_isWindows)
                {
                    // Only the first processor instance is read; with no instances the result
                    // stays empty, and a null property becomes the literal "processorId".
                    var mos = new ManagementClass("win32_processor").GetInstances();
                    var processorId = string.Empty;
                    foreach (var o in mos)
                    {
                        var managementObject = (ManagementObject)o;
                        processorId = managementObject.Properties["processorID"]?.Value?.ToString() ?? "processorId";
                        break;
                    }
                    return processorId;
                }
                else if (_isLinux)
                {
                    var result = ShellHelper.Bash("dmidecode --type processor");
                    // The "+ 4" skips "ID:" plus the following space; the value is then cut at the
                    // newline and inner spaces are removed. If no match is found, the whole
                    // command output is used.
                    var index = result.IndexOf("ID:", StringComparison.InvariantCultureIgnoreCase);
                    return index != -1 ? result.Substring(index + 4).GetUntilOrFull("\n").Replace(" ", "") : result;
                }
            }
            catch (Exception)
            {
                return "GET CPU INFO ERROR";
            }
            // Outside the try block, so on an unsupported OS this exception reaches the caller
            // instead of becoming an error string; the same holds for each collector.
            throw new NotSupportedException(UnsupportedSystemExceptionMsg);
        }

        private string GetHDDSerialNo()
        {
            try
            {
                if (_isWindows)
                {
                    var mos = new ManagementClass("Win32_LogicalDisk").GetInstances();
                    var stringBuilder = new StringBuilder();
                    foreach (var o in mos)
                    {
                        var managementObject = (ManagementObject)o;
                        // A missing DriveType is treated as local. Equals compares the boxed WMI
                        // value with a boxed uint, so it succeeds only when both hold the same
                        // numeric type.
                        if ((managementObject["DriveType"] ?? LocalDiscDriveType).Equals(LocalDiscDriveType))
                        {
                            stringBuilder.Append(Convert.ToString(managementObject["VolumeSerialNumber"] ?? "HardwareSerial"));
                        }
                        // Size and SystemName are appended for every logical disk, local or not,
                        // so the set of mounted volumes affects the result.
                        stringBuilder.Append(Convert.ToString(managementObject["Size"] ?? "UnknownSize"));
                        stringBuilder.Append(managementObject["SystemName"] ?? "Name");
                    }
                    return stringBuilder.ToString();
                }
                else if (_isLinux)
                {
                    // Reads only /dev/sda; the offset 10 is the length of "ID_SERIAL=".
                    var result = ShellHelper.Bash("udevadm info --query=all --name=/dev/sda | grep ID_SERIAL");
                    var index = result.IndexOf("ID_SERIAL=", StringComparison.InvariantCultureIgnoreCase);
                    return index != -1 ? result.Substring(index + 10).GetUntilOrFull("\n") : result;
                }
            }
            catch (Exception)
            {
                return "GET HDD INFO ERROR";
            }
            throw new NotSupportedException(UnsupportedSystemExceptionMsg);
        }

        private string GetMotherBoardId()
        {
            try
            {
                if (_isWindows)
                {
                    // Connects explicitly to the local machine's root\cimv2 namespace by machine
                    // name.
                    var mbs = new ManagementScope(@"\\" + Environment.MachineName + @"\root\cimv2");
                    mbs.Connect();
                    var managementProperties = new ManagementObject(mbs,
                            new ManagementPath("Win32_BaseBoard.Tag=\"Base Board\""),
                            new ObjectGetOptions())
                        .Properties;
                    foreach (var managementProperty in managementProperties)
                    {
                        if (managementProperty.Name == "SerialNumber")
                        {
                            // Convert.ToString turns a null serial into an empty string, not the
                            // fallback below.
                            return Convert.ToString(managementProperty.Value);
                        }
                    }
                    return "MotherBoard";
                }
                else if (_isLinux)
                {
                    var result = ShellHelper.Bash("dmidecode -t 2");
                    var index = result.IndexOf("Serial Number:", StringComparison.InvariantCultureIgnoreCase);
                    // 14 is the length of "Serial Number:", so the value keeps its leading space.
                    return index != -1 ? result.Substring(index + 14).GetUntilOrFull("\n") : result;
                }
            }
            catch (Exception)
            {
                return "GET MOTHERBOARD INFO ERROR";
            }
            throw new NotSupportedException(UnsupportedSystemExceptionMsg);
        }

        private string GetRAMSerialNumber()
        {
            try
            {
                if (_isWindows)
                {
                    var managementScope = new ManagementScope();
                    var objectQuery = new ObjectQuery("SELECT * FROM Win32_PhysicalMemory");
                    var searcher = new ManagementObjectSearcher(managementScope, objectQuery);
                    var result = searcher.Get();
                    var foundData = new StringBuilder();
                    foreach (var o in result)
                    {
                        var managementObject = (ManagementObject)o;
                        foreach (var ramProperty in _ramProperties)
                        {
                            // Null properties become "NoData" so each module always adds one entry
                            // per listed property.
                            foundData.Append(Convert.ToString(managementObject[ramProperty] ?? "NoData"));
                        }
                    }
                    return foundData.ToString();
                }
                else if (_isLinux)
                {
                    var result = ShellHelper.Bash("dmidecode --type 17");
                    var index = result.IndexOf("Serial Number:", StringComparison.InvariantCultureIgnoreCase);
                    // Only the first "Serial Number:" in the output is used, meaning the first
                    // memory device listed.
                    return index != -1 ? result.Substring(index + 14).GetUntilOrFull("\n") : result;
                }

            }
            catch (Exception)
            {
                return "GET RAM INFO ERROR";
            }
            throw new NotSupportedException(UnsupportedSystemExceptionMsg);
        }

        private string OsInstallationDate()
        {
            try
            {
                if (_isWindows)
                {
                    var localMachine = Registry.LocalMachine;
                    var currentVersion = localMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", false);
                    // A missing key yields "0"; a missing InstallDate value makes ToString throw,
                    // which the catch turns into "GET OS ERROR".
                    return currentVersion != null ? currentVersion.GetValue("InstallDate").ToString() : "0";
                }
                else if (_isLinux)
                {
                    // Takes the root filesystem's Birth line from stat, strips the label, and
                    // keeps bytes 2 through 11 of what remains.
                    return ShellHelper.Bash("stat / | grep \"Birth\" | sed 's/Birth: //g' | cut -b 2-11");
                }
            }
            catch (Exception)
            {
                return "GET OS ERROR";
            }
            throw new NotSupportedException(UnsupportedSystemExceptionMsg);
        }
    }

    internal static class ShellHelper
    {
        /// <summary>
        /// Extension on string; runs the text through bash -c with only double quotes escaped, so
        /// the command must not rely on other quoting. Standard error is not captured, so a failing
        /// command usually yields empty output.
        /// </summary>
        public static string Bash(this string command)
        {
            var escapedArgs = command.Replace("\"", "\\\"");

            var process = new Process()
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "/bin/bash",
                    Arguments = $"-c \"{escapedArgs}\"",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                }
            };
            process.Start();
            // Standard output is read to the end before waiting, so a full pipe buffer cannot
            // block the child while this side waits for exit.
            string result = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            return result;
        }
    }

    internal static class StringHelper
    {
        /// <summary>
        /// Returns text before the first stopAt; for example "ABC\nDEF" with "\n" gives "ABC".
        /// Null, blank text, no match, or a match at index 0 returns the input unchanged, so
        /// "\nABC" stays "\nABC".
        /// </summary>
        public static string GetUntilOrFull(this string text, string stopAt)
        {
            if (!String.IsNullOrWhiteSpace(text))
            {
                var charLocation = text.IndexOf(stopAt, StringComparison.Ordinal);

                if (charLocation > 0)
                {
                    return text.Substring(0, charLocation);
                }
            }

            return text;
        }
    }
}
