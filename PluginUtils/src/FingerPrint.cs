/*
 * Builds a machine identifier from three WMI queries: the processor ID, the baseboard serial
 * number and the volume serial numbers of the logical disks. Each query sits in its own try block,
 * so an exception in one leaves only that part empty. Null objects or values along the way are
 * reported through Logger under the app name "Any". The parts are joined into one string, which is
 * passed to Common.RemoveSafely with 256.
 */
using PluginUtils.ErrorLogging;
using System;
using System.Management;
using Utils;

namespace PluginUtils
{
    static class FingerPrint
    {
        /// <summary>
        /// Length of the fixed part of the identifier: with all three parts empty the joined string
        /// is x___, exactly four characters, which FingerPrintCreator compares against.
        /// </summary>
        internal const ushort amountBaseCharacters = 4;

        internal static string Value()
        {
            string processorId = "";

            try
            {
                ManagementObjectSearcher mbs = new ManagementObjectSearcher("Select * From Win32_processor");
                if (mbs == null) Logger.LogError("mbs is null", "Any");
                else
                {
                    ManagementObjectCollection mbsList = mbs.Get();
                    if (mbsList == null) Logger.LogError("mbsList is null", "Any");
                    else
                        foreach (ManagementObject mo in mbsList)
                        {
                            if (mo == null) Logger.LogError("mo is null", "Any");
                            else
                            {
                                // With several processors returned, each one overwrites
                                // processorId, so the last one's ID is kept.
                                var processorID = mo["ProcessorID"];
                                if (processorID == null) Logger.LogError("processorID is null", "Any");
                                else
                                    processorId = processorID.ToString();
                            }
                        }
                }
            }
            catch (Exception) { }

            string motherBoardSerial = "";

            try
            {
                ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard");
                if (mos == null) Logger.LogError("mos is null", "Any");
                else
                {
                    var moc = mos.Get();
                    if (moc == null) Logger.LogError("moc is null", "Any");
                    else
                        foreach (ManagementObject mo in moc)
                        {
                            if (mo == null) Logger.LogError("mo motherboard is null", "Any");
                            else
                            {
                                var so = mo["SerialNumber"];
                                if (so == null) Logger.LogError("serial number is null", "Any");
                                else
                                {
                                    // As with processors, the last baseboard returned wins.
                                    string serial = (string)so;
                                    if (serial == null) Logger.LogError("string serial number is null", "Any");
                                    else motherBoardSerial = serial;
                                }
                            }
                        }
                }
            }
            catch (Exception) { }

            string serialNumb = "";

            try
            {
                var mangnmt = new ManagementClass("Win32_LogicalDisk");
                if (mangnmt == null) Logger.LogError("mangnmt is null", "Any");
                else
                {
                    var mcol = mangnmt.GetInstances();
                    if (mcol == null) Logger.LogError("mcol is null", "Any");
                    else
                        foreach (ManagementObject strt in mcol)
                        {
                            if (strt == null) Logger.LogError("strt is null", "Any");
                            else
                            {
                                var serialNumberObj = strt["VolumeSerialNumber"];
                                if (serialNumberObj != null)
                                {
                                    // Serials from all disks that report one are concatenated with
                                    // no separator; disks without a serial are skipped without
                                    // logging, unlike the other two queries.
                                    serialNumb += (string)serialNumberObj;
                                }
                            }
                        }
                }
            }
            catch (Exception) { }

            // Example: processor AB, board 12 and volumes C1 and D2 give x_AB_12_C1D2 before
            // RemoveSafely.
            return Common.RemoveSafely("x_" + processorId + "_" + motherBoardSerial + "_" + serialNumb, 256);
        }
    }
}
