/*
 * Builds a machine-bound licence key from hardware identifiers read through WMI and the network
 * interfaces. ComputeLicenseKey has six flags, one per group of the key. A flag that is on hashes
 * one identifier string with MD5 and keeps two digest bytes as hex. A flag that is off hashes the
 * key built so far instead, so each group still depends on the earlier ones. The identifier
 * strings come from the Read methods, most of them through ReadWmiProperty.
 */
using System;
using System.Management;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Text;
using System.Security.Cryptography;

namespace Licensing
{
    partial class LicenseKeyProvider : LicenseProvider
    {
        /// <summary>
        /// The flags map to readers in this order: includeMachineName to ReadBaseboardIds,
        /// includeLicensee to ReadFirstInstanceId, includeDriveSig to ReadMacAddress, includeCpuID
        /// to ReadComputerSystemIds, includeVol to ReadSearchedSerial and includeNicos to
        /// ReadBiosSerial. With every flag off the key is five dash-separated groups of four hex
        /// digits. includeMachineName adds a sixth group in front.
        /// </summary>
        internal static string ComputeLicenseKey(
           bool includeLicensee,
           bool includeDriveSig,
           bool includeCpuID,
           bool includeVol,
           bool includeMachineName,
           bool includeNicos
           )
        {
            // The whole key is built while SyncRoot is held, so concurrent callers compute one at
            // a time.
            lock (SyncRoot)
            {
                String Sig = "";
                MD5 md5 = new MD5CryptoServiceProvider();

                if (includeMachineName)
                {
                    // The identifier is hashed as UTF-16 bytes (Encoding.Unicode). Bytes 3 and 11
                    // of the 16-byte digest are written as two uppercase hex digits each, so every
                    // group is exactly four characters.
                    byte[] b = md5.ComputeHash(
                                  System.Text.Encoding.Unicode.GetBytes(ReadBaseboardIds()));
                    Sig = b[3].ToString("X2");
                    Sig += b[11].ToString("X2") + "-";
                }
                else
                    Sig = "";




                if (includeLicensee)
                {
                    byte[] b = md5.ComputeHash(
                                  System.Text.Encoding.Unicode.GetBytes(ReadFirstInstanceId()));

                    Sig += b[3].ToString("X2");
                    Sig += b[11].ToString("X2") + "-";
                }
                else
                {
                    // With the flag off, the key built so far is hashed instead, so the group is
                    // fixed by the earlier groups and is the same on every machine. When
                    // includeMachineName is also off, Sig is empty at this point.
                    byte[] b = md5.ComputeHash(
                     System.Text.Encoding.Unicode.GetBytes(Sig));

                    Sig += b[6].ToString("X2");
                    Sig += b[7].ToString("X2") + "-";
                }


                if (includeDriveSig)
                {
                    byte[] b = md5.ComputeHash(
                                  System.Text.Encoding.Unicode.GetBytes(ReadMacAddress()));
                    Sig += b[3].ToString("X2");
                    Sig += b[11].ToString("X2") + "-";
                }
                else
                {
                    // Each fallback keeps its own byte pair (6 and 7, 15 and 7, 2 and 14, 1 and 9,
                    // 6 and 8), so consecutive fallback groups differ even though each hashes a
                    // growing Sig.
                    byte[] b = md5.ComputeHash(
                                  System.Text.Encoding.Unicode.GetBytes(Sig));
                    Sig += b[15].ToString("X2");
                    Sig += b[7].ToString("X2") + "-";
                }


                if (includeCpuID)
                {
                    byte[] b = md5.ComputeHash(
                                  System.Text.Encoding.Unicode.GetBytes(ReadComputerSystemIds()));
                    Sig += b[3].ToString("X2");
                    Sig += b[11].ToString("X2") + "-";
                }
                else
                {
                    byte[] b = md5.ComputeHash(
                                  System.Text.Encoding.Unicode.GetBytes(Sig));
                    Sig += b[2].ToString("X2");
                    Sig += b[14].ToString("X2") + "-";
                }


                if (includeVol)
                {
                    byte[] b = md5.ComputeHash(
                                  System.Text.Encoding.Unicode.GetBytes(ReadSearchedSerial()));
                    Sig += b[3].ToString("X2");
                    Sig += b[11].ToString("X2") + "-";
                }
                else
                {
                    byte[] b = md5.ComputeHash(
                                  System.Text.Encoding.Unicode.GetBytes(Sig));
                    Sig += b[1].ToString("X2");
                    Sig += b[9].ToString("X2") + "-";
                }


                // The last group has no trailing dash, so the key has no dash at its end.
                if (includeNicos)
                {
                    byte[] b = md5.ComputeHash(
                                  System.Text.Encoding.Unicode.GetBytes(ReadBiosSerial()));
                    Sig += b[3].ToString("X2");
                    Sig += b[11].ToString("X2");
                }
                else
                {
                    byte[] b = md5.ComputeHash(
                                  System.Text.Encoding.Unicode.GetBytes(Sig));
                    Sig += b[6].ToString("X2");
                    Sig += b[8].ToString("X2");
                }

                return Sig;
            }
        }

        /// <summary>
        /// Joins the values of one property of a WMI class, of its first instance only when
        /// firstOnly is set.
        /// </summary>
        static string ReadWmiProperty(string className, string propertyName, bool firstOnly)
        {
            // The values of all instances are joined with no separator. A query that returns no
            // instances gives an empty string, and a null property value adds nothing because
            // Convert.ToString turns null into an empty string.
            StringBuilder values = new StringBuilder();
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT " + propertyName + " FROM " + className))
            {
                foreach (ManagementBaseObject item in searcher.Get())
                {
                    values.Append(Convert.ToString(item[propertyName]));
                    // With firstOnly, only the first instance in WMI's enumeration order counts,
                    // for example the first processor or logical disk.
                    if (firstOnly) break;
                }
            }
            return values.ToString();
        }

        internal static string ReadBaseboardIds()
            => ReadWmiProperty("Win32_BaseBoard", "SerialNumber", false);

        internal static string ReadFirstInstanceId()
            => ReadWmiProperty("Win32_Processor", "ProcessorId", true);

        /// <summary>
        /// The address of the first network interface that is up and not a loopback one.
        /// </summary>
        internal static string ReadMacAddress()
        {
            // This takes the first adapter in enumeration order that is up and is not a loopback
            // adapter. PhysicalAddress.ToString gives its hex digits without separators.
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                if (adapter.OperationalStatus == OperationalStatus.Up && adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    return adapter.GetPhysicalAddress().ToString();
            // No qualifying adapter gives an empty string.
            return "";
        }

        internal static string ReadComputerSystemIds()
            => ReadWmiProperty("Win32_ComputerSystemProduct", "UUID", false);

        internal static string ReadSearchedSerial()
            => ReadWmiProperty("Win32_LogicalDisk", "VolumeSerialNumber", true);

        internal static string ReadBiosSerial()
            => ReadWmiProperty("Win32_BIOS", "SerialNumber", false);
    }
}
