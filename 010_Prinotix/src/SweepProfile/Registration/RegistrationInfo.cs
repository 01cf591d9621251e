/*
 * Describes the machine for a registration request: plugin and version strings, network adapters,
 * drives and a few system values. SystemInfo fills itself from Environment when it is created.
 * Adapter and drive entries are copied from NetworkInterface and System.IO.DriveInfo through their
 * constructors. The parameterless constructors leave fields empty, as XmlSerializer needs them.
 */
using System;
using System.Net.NetworkInformation;

namespace Prinotix.SweepProfile.Registration
{
    /// <summary>
    /// The machine description of a registration request; serialized with XmlSerializer.
    /// </summary>
    public class RegistrationInfo
    {
        public string Plugin { get; set; }
        public string Version { get; set; }
        public NetworkInterfaceInfo[] NetworkInterfaces { get; set; }
        public DriveInfo[] DrivesInfo { get; set; }
        public SystemInfo AdditionalSystemInfo { get; set; } = new SystemInfo();

        public class SystemInfo
        {
            public string WindowsDirectory { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            public string MachineName { get; set; } = Environment.MachineName;
            public string OSVersion { get; set; } = Environment.OSVersion.ToString();
        }

        public class NetworkInterfaceInfo
        {
            public NetworkInterfaceInfo() { }

            public NetworkInterfaceInfo(NetworkInterface nic)
            {
                Name = nic.Name;
                Description = nic.Description;
                Type = nic.NetworkInterfaceType.ToString();
                // PhysicalAddress.ToString gives the bytes as hex digits with no separators, for
                // example 001122AABBCC.
                MacAddress = nic.GetPhysicalAddress().ToString();
            }

            public string Name { get; set; }
            public string Description { get; set; }
            public string Type { get; set; }
            public string MacAddress { get; set; }
        }

        public class DriveInfo
        {
            public DriveInfo() { }

            public DriveInfo(System.IO.DriveInfo drive, string windowsDirectory)
            {
                Name = drive.Name;
                // DriveFormat and TotalSize throw IOException for a drive that is not ready, so
                // only ready drives can be passed in.
                Format = drive.DriveFormat;
                TotalSize = drive.TotalSize;
                // A case-insensitive prefix test: with C:\Windows, drive "C:\" is marked system
                // and "D:\" is not. A null or empty directory marks no drive.
                IsSystem = !string.IsNullOrEmpty(windowsDirectory) && windowsDirectory.StartsWith(drive.Name, StringComparison.OrdinalIgnoreCase);
            }

            public string Name { get; set; }
            public string Format { get; set; }
            public long TotalSize { get; set; }
            public bool IsSystem { get; set; }
        }
    }
}
