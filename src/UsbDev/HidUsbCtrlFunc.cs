/*
 * Lists the HID devices on the system and keeps the ones that match the printer vendor for the
 * current operating system. It also moves 65-byte reports to and from an open HidStream. VendorReq
 * packs a small setup block, sends it through BulkWrite as a single report, and then collects the
 * reply through BulkRead, so a caller only needs a stream from one of the devices GetHidDevices
 * returned. GetDevType and GetDevName turn a device path into an EN_DevType value or a display
 * name by substring matching. The Is* predicates group those values into families, and
 * GetPrinterDPI gives a resolution per PrinterSeries. The only shared state is the static
 * IsEnabled flag and the two report lengths.
 */
using CustomerDefineNamespace;
using HidSharp;
using Microsoft.Win32;
using Vellevia.SDK.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Vellevia.SharePrint.Services.UsbDev
{
    /// <summary>
    /// HID USB helper for the label printers
    /// </summary>
    public class HidUsbCtrlFunc
    {
        /// <summary>
        /// Holds the result of the most recent GetHidDevices scan. It is reset to false when a scan
        /// starts and set true only if that scan kept at least one device; because it is static,
        /// every caller sees the same value.
        /// </summary>
        public static bool IsEnabled = false;

        /// <summary>
        /// Gets the connected printer HID devices
        /// </summary>
        /// <returns></returns>
        public static System.Collections.Generic.List<HidDevice> GetHidDevices()
        {
            // Clearing the flag first means it stays false if the scan throws or finds nothing.
            IsEnabled = false;
            // A new list is built on every call, so the result is never null; callers get an empty
            // list when nothing matches.
            System.Collections.Generic.List<HidDevice> printerDevices = new System.Collections.Generic.List<HidDevice>();

            // All HID devices of the system
            var foundDevices = DeviceList.Local.GetHidDevices();
            // The null and Count tests only decide whether to loop at all, so an empty enumeration
            // gives the same empty list as no matches.
            if (foundDevices != null && foundDevices.Count() > 0)
            {
                foreach (var device in foundDevices)
                {
                    // The platform is tested for each device, and each OS branch uses its own rule
                    // because device paths are shaped differently on each system.
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        // On Windows the upper-cased instance path must contain both the vendor
                        // text VID_1820 and MI_00, the Windows marker for interface 0 of a
                        // composite USB device, so the printer's other interfaces are left out.
                        if (device.DevicePath.ToUpper().Contains("VID_1820") && device.DevicePath.ToUpper().Contains("MI_00"))
                        {
                            // Console output is written once per kept device, so a scan logs one
                            // line per match on this platform.
                            Console.WriteLine("运行在 Windows 平台");
                            Console.WriteLine(device);
                            printerDevices.Add(device);
                        }
                    }
                    else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                    {
                        // On Linux the path must be a hidraw node, and the numeric vendor ID 6176
                        // equals 0x1820, the same vendor as the Windows text match; lower-casing
                        // makes the hidraw test case-insensitive.
                        if (device.VendorID == 6176 && device.DevicePath.ToLower().Contains("hidraw"))
                        {
                            Console.WriteLine("运行在 Linux 平台");
                            printerDevices.Add(device);
                        }
                    }
                    else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                    {
                        // On macOS only the numeric VendorID is compared, with no interface
                        // filter, so every HID interface of a matching device is kept.
                        if (device.VendorID == 0x1820)
                        {
                            Console.WriteLine("运行在 macOS 平台");
                            Console.WriteLine(device);
                            printerDevices.Add(device);
                        }
                    }
                    else
                    {
                        // Any other operating system uses the same vendor-only rule as the macOS
                        // branch.
                        if (device.VendorID == 0x1820)
                        {
                            Console.WriteLine(device);
                            printerDevices.Add(device);
                        }
                    }
                }
            }

            // The flag is set only after the loop finishes, so it reflects the whole scan rather
            // than the first match.
            IsEnabled = printerDevices.Count > 0;
            return printerDevices;
        }
        /// <summary>
        /// Sends an 8-byte vendor setup block through BulkWrite. Only if that write reports success
        /// does it read the reply into bRead. It returns the last step's result (1 or -1), or 0
        /// when an exception is thrown before BulkWrite returns.
        /// </summary>
        public static int VendorReq(HidStream hFile, byte wIndex, ushort wValue, byte[] bRead, int nTimeOut)
        {
            // Starts at 0, so a failure before any write is reported as 0, which is distinct from
            // the -1 that BulkWrite and BulkRead use.
            int returnValue = 0;
            try
            {
                byte[] pSetupPacket = new byte[8];
                // 0xC0 is the standard USB bmRequestType for a device-to-host vendor request
                // addressed to the device; 0x40 fills the request-code byte.
                pSetupPacket[0] = 0xc0;
                pSetupPacket[1] = 0x40;
                // wValue is placed high byte first: for wValue 0x1234, byte 2 is 0x12 and byte 3
                // is 0x34.
                pSetupPacket[2] = (byte)(wValue >> 8);
                pSetupPacket[3] = (byte)wValue;
                // Only one byte of index is carried; byte 5, its high half, is always zero.
                pSetupPacket[4] = wIndex;
                pSetupPacket[5] = 0x00;
                // Bytes 6 and 7 hold the length field low byte first, so every request states 8
                // bytes no matter how large bRead is.
                pSetupPacket[6] = 0x08;
                pSetupPacket[7] = 0x00;
                // Eight bytes fit in one 64-byte payload, so BulkWrite sends exactly one report
                // here.
                returnValue = BulkWrite(hFile, pSetupPacket, pSetupPacket.Length, 0);
                if (returnValue > 0)
                {
                    // The read length is the whole of bRead, so the caller's buffer size decides
                    // how many reports BulkRead waits for, one per 63 bytes.
                    returnValue = BulkRead(hFile, bRead, bRead.Length, nTimeOut);
                }
            }
            catch
            {
            }
            return returnValue;
        }

        /// <summary>
        /// Same as the 8-byte form, but it appends wValue2 after the length field to make a 10-byte
        /// block; the length bytes still state 8.
        /// </summary>
        public static int VendorReq(HidStream hFile, byte wIndex, ushort wValue1, ushort wValue2, byte[] bRead, int nTimeOut)
        {
            int returnValue = 0;
            try
            {
                byte[] pSetupPacket = new byte[10];
                pSetupPacket[0] = 0xc0;
                pSetupPacket[1] = 0x40;
                pSetupPacket[2] = (byte)(wValue1 >> 8);
                pSetupPacket[3] = (byte)wValue1;
                pSetupPacket[4] = wIndex;
                pSetupPacket[5] = 0x00;
                pSetupPacket[6] = 0x08;
                pSetupPacket[7] = 0x00;
                // wValue2 is also placed high byte first: 0xABCD gives bytes 0xAB then 0xCD.
                pSetupPacket[8] = (byte)(wValue2 >> 8);
                pSetupPacket[9] = (byte)wValue2;
                returnValue = BulkWrite(hFile, pSetupPacket, pSetupPacket.Length, 0);
                if (returnValue > 0)
                {
                    // The reply is read the same way as in the 8-byte overload, so the bRead
                    // length again sets how many reports are awaited.
                    returnValue = BulkRead(hFile, bRead, bRead.Length, nTimeOut);
                }
            }
            catch
            {
            }
            return returnValue;
        }
        /// <summary>
        /// Sets the report size for reads: one report-ID byte plus 64 payload bytes. BulkRead steps
        /// by readLength - 2 (63) when deciding it has read enough.
        /// </summary>
        private static int readLength = 65;
        /// <summary>
        /// BulkWrite sends reports of this size with byte 0 left zero and writeLength - 1 (64)
        /// payload bytes in each.
        /// </summary>
        private static int writeLength = 65;
        /// <summary>
        /// Reads reports from the device
        /// </summary>
        /// <param name="hDev"></param>
        /// <param name="lpRead">buffer for the data read</param>
        /// <param name="nLen">length to read</param>
        /// <returns></returns>
        public static int BulkRead(HidStream hDev, byte[] lpRead, int nLen, int dwTimeOut)
        {
            // Stays -1 unless at least one report is copied into lpRead.
            int result = -1;

            try
            {
                // A stream that cannot read returns -1 at once without waiting for data.
                if (hDev.CanRead)
                {
                    try
                    {
                        // count is the number of reports copied so far; it sets both the
                        // destination offset and the stop test.
                        int count = 0;
                        while (true)
                        {
                            // The timeout is set again before every Read, so dwTimeOut limits each
                            // report rather than the whole transfer.
                            hDev.ReadTimeout = dwTimeOut;
                            // Read blocks for one input report. An exception from it, such as on
                            // timeout, leaves the loop through the inner catch and keeps whatever
                            // result was already set.
                            byte[] dataReport = hDev.Read();
                            if (lpRead != null)
                            {
                                // The first two bytes of each report are skipped and the rest is
                                // copied into lpRead at count times the per-report payload. With
                                // 65-byte reports that is 63 bytes per report at offsets 0, 63,
                                // 126 and so on, with each copy capped at the nLen bytes still left.
                                Array.Copy(dataReport, 2, lpRead, count * (dataReport.Length - 2), Math.Min(dataReport.Length - 2, nLen - count * (dataReport.Length - 2)));
                                result = 1; count++;
                                // The loop stops once count * 63 >= nLen. For nLen 8, one report
                                // is enough (63 >= 8); for nLen 100, two reports are read (126 >=
                                // 100).
                                if (count * (readLength - 2) >= nLen)
                                    break;
                            }
                        }

                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
                // Only an exception from outside the read loop, such as from the CanRead test,
                // ends up here.
                result = -1;
            }

            return result;

        }

        /// <summary>
        /// Splits lpWrite into 64-byte payloads and writes one report per payload in order. It
        /// returns 1 if any write succeeded and -1 if none did, and write exceptions are swallowed.
        /// </summary>
        public static int BulkWrite(HidStream hDev, byte[] lpWrite, int nLen, int dwTimeOut)
        {
            int result = -1;
            // One buffer is reused for every report, which is why it is cleared at the top of each
            // pass.
            byte[] dataReport = new byte[writeLength];
            // The report count is nLen / 64 rounded up. For example, nLen 8 gives one report, and
            // nLen 100 gives two: bytes 0–63, then bytes 64–99 followed by zero padding.
            var reportCount = (nLen + writeLength - 2) / (writeLength - 1);
            for (int i = 0; i < reportCount; i++)
            {
                // Clearing keeps the report-ID byte at zero and pads the tail of the last report
                // with zeros instead of leftovers from the previous report.
                Array.Clear(dataReport, 0, dataReport.Length);
                // j starts at 1 so the payload lands in bytes 1–64, behind the report-ID byte.
                for (int j = 1; j < writeLength; j++)
                {
                    var index = i * (writeLength - 1) + (j - 1);
                    // The bound is lpWrite.Length rather than nLen, so copying stops at the end of
                    // the array.
                    if (lpWrite.Length <= index)
                        break;

                    dataReport[j] = lpWrite[index];
                }

                // The CanWrite test is repeated for every report; when the stream cannot write,
                // nothing is sent and result stays -1.
                if (hDev.CanWrite)
                {
                    try
                    {
                        hDev.Write(dataReport);
                        // Set after any successful report, so a later failed report does not reset
                        // it.
                        result = 1;
                    }
                    catch
                    {
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Gets the device type from the device path
        /// </summary>
        /// <param name="path">The device path</param>
        /// <returns>The device type</returns>
        public static int GetDevType(string path)
        {
            // 0 is returned when no pattern matches.
            int DevType = 0;
            // Matches are plain substrings anywhere in the path, not tied to the product-ID field,
            // so within each else-if chain the first pattern that appears wins. Upper-casing lets
            // hex patterns such as "209B" match either case.
            path = path.ToUpper();

            // The 0055-with-0471 pair is tested first and returns BP108 at once, so the BP106T
            // rule below never sees it.
            if (path.Contains("0055") && path.Contains("0471"))
            {
                DevType = (int)EN_DevType.BP108;
                return DevType;
            }
            // This test heads the BP chain, so 0106 to 0109 are tried only when neither 0055 nor
            // 209B appears. The second chain below runs regardless and overwrites DevType whenever
            // it matches, so its patterns take priority.
            if (path.Contains("0055") || path.Contains("209B"))
            {
                DevType = (int)EN_DevType.BP106T;
            }
            else if (path.Contains("0106"))
            {
                DevType = (int)EN_DevType.BP106;
            }
            else if (path.Contains("0107"))
            {
                DevType = (int)EN_DevType.BP106T;
            }
            else if (path.Contains("0108") || path.Contains("0055"))
            {
                DevType = (int)EN_DevType.BP108;
            }
            else if (path.Contains("0109"))
            {
                DevType = (int)EN_DevType.BP108T;
            }

            //DevType = TP80
            if (path.Contains("2029"))
                DevType = (int)EN_DevType.TP80;
            //DevType = TP66
            else if (path.Contains("0666"))
                DevType = (int)EN_DevType.TP1638;
            //DevType = T50A
            else if (path.Contains("2070"))
                DevType = (int)EN_DevType.T50;
            //DevType = T50 Max
            else if (path.Contains("2071"))
                DevType = (int)EN_DevType.T80;
            //DevType = T50M Plus
            else if (path.Contains("2072"))
                DevType = (int)EN_DevType.T50Plus;
            //DevType = T50 Pro
            else if (path.Contains("2073"))
                DevType = (int)EN_DevType.T50Pro;
            //DevType = T50S
            else if (path.Contains("2074"))
                DevType = (int)EN_DevType.T50S;
            //DevType = T80S
            else if (path.Contains("2075"))
                DevType = (int)EN_DevType.T80SPlus;
            //DevType = T50 Pro
            else if (path.Contains("2076"))
                DevType = (int)EN_DevType.T50Pro;
            //DevType = T50i
            else if (path.Contains("2077"))
                DevType = (int)EN_DevType.T50Pro;
            //DevType = MP50
            else if (path.Contains("2064"))
                DevType = (int)EN_DevType.MP50L;
            //DevType = ZJ50
            else if (path.Contains("2068"))
                DevType = (int)EN_DevType.MP50L_WL;
            //DevType = MP50 Pro
            else if (path.Contains("2065"))
                DevType = (int)EN_DevType.MP50S;
            //DevType = TP76i
            else if (path.Contains("202B"))
                DevType = (int)EN_DevType.TP6541;
            //DevType = MP7640
            else if (path.Contains("2031"))
                DevType = (int)EN_DevType.MP7640;
            //DevType = MP7640M
            else if (path.Contains("2061"))
                DevType = (int)EN_DevType.MP7640M;
            //DevType = TP2000M
            else if (path.Contains("2060"))
                DevType = (int)EN_DevType.TP2000M;
            //DevType = TP2000
            else if (path.Contains("2038") || path.Contains("20AA"))
                DevType = (int)EN_DevType.TP2000;
            //DevType = LCP8150
            else if (path.Contains("2036"))
                DevType = (int)EN_DevType.LCP8150;
            //DevType = SP150
            else if (path.Contains("2037"))
                DevType = (int)EN_DevType.SP150;
            //DevType = SP300
            else if (path.Contains("2025"))
                DevType = (int)EN_DevType.SP300;
            //DevType = SP350
            else if (path.Contains("2032"))
                DevType = (int)EN_DevType.SP350;
            //DevType = SP650
            else if (path.Contains("2033"))
                DevType = (int)EN_DevType.SP650;
            //DevType = SP350
            else if (path.Contains("203D"))
                DevType = (int)EN_DevType.SP350;
            //DevType = SP650
            else if (path.Contains("203E"))
                DevType = (int)EN_DevType.SP650;
            //DevType = SP650E
            else if (path.Contains("203F"))
                DevType = (int)EN_DevType.SP650;
            //DevType = SP500
            else if (path.Contains("2024"))
                DevType = (int)EN_DevType.SP500;
            //DevType = SP600
            else if (path.Contains("2026"))
                DevType = (int)EN_DevType.SP600;
            //DevType = SP750
            else if (path.Contains("2034"))
                DevType = (int)EN_DevType.SP750;
            //DevType = SP850
            else if (path.Contains("2035"))
                DevType = (int)EN_DevType.SP850;
            //DevType = PP323
            else if (path.Contains("2039"))
                DevType = (int)EN_DevType.PP323;
            //DevType = LP6400
            else if (path.Contains("2027"))
                DevType = (int)EN_DevType.LP6400;
            //DevType = LP6185A
            else if (path.Contains("203A"))
                DevType = (int)EN_DevType.LP6185A;
            //DevType = LP6245A
            else if (path.Contains("203B"))
                DevType = (int)EN_DevType.LP6245A;
            //DevType = LP6185C
            else if (path.Contains("2040"))
                DevType = (int)EN_DevType.LP6185C;
            //DevType = LP6245C
            else if (path.Contains("2041"))
                DevType = (int)EN_DevType.LP6245C;
            //DevType = LP6245E
            else if (path.Contains("2042"))
                DevType = (int)EN_DevType.LP6245E;
            //DevType = LP7120
            else if (path.Contains("2043"))
                DevType = (int)EN_DevType.LP7120;
            //DevType = LP7180
            else if (path.Contains("2045"))
                DevType = (int)EN_DevType.LP7180;
            //DevType = LP7240
            else if (path.Contains("2047"))
                DevType = (int)EN_DevType.LP7240;
            //DevType = LP7360
            else if (path.Contains("2049"))
                DevType = (int)EN_DevType.LP7360;
            //DevType = LP7365
            else if (path.Contains("204B"))
                DevType = (int)EN_DevType.LP7365;
            //DevType = LP5185C
            else if (path.Contains("2050"))
                DevType = (int)EN_DevType.LP5185C;
            //DevType = LP5185E
            else if (path.Contains("2051"))
                DevType = (int)EN_DevType.LP5185E;
            //DevType = LP5245C
            else if (path.Contains("2052"))
                DevType = (int)EN_DevType.LP5245C;
            //DevType = LP5245E
            else if (path.Contains("2053"))
                DevType = (int)EN_DevType.LP5245E;
            //DevType = H816GR
            else if (path.Contains("2055"))
                DevType = (int)EN_DevType.H816GR;
            //DevType = H712W
            else if (path.Contains("2058"))
                DevType = (int)EN_DevType.H712W;
            //DevType = LCP8320
            else if (path.Contains("203C"))
                DevType = (int)EN_DevType.LCP8320;
            //DevType = TP76i
            else if (path.Contains("202C"))
                DevType = (int)EN_DevType.TP6541;
            //DevType = TP76i
            else if (path.Contains("202D"))
                DevType = (int)EN_DevType.TP80;
            //DevType = TP80A
            else if (path.Contains("202E"))
                DevType = (int)EN_DevType.TP1638A;
            //DevType = TP86A
            else if (path.Contains("202F"))
                DevType = (int)EN_DevType.TP1638B;
            //DevType = TP80A
            else if (path.Contains("2080"))
                DevType = (int)EN_DevType.TP1638A;
            //DevType = TP86A
            else if (path.Contains("2081"))
                DevType = (int)EN_DevType.TP1638B;
            //DevType = TP76E
            else if (path.Contains("2082"))
                DevType = (int)EN_DevType.TP6541;
            //DevType = TP66i
            else if (path.Contains("2083"))
                DevType = (int)EN_DevType.TP6541;
            //DevType = TP90
            else if (path.Contains("2084"))
                DevType = (int)EN_DevType.TP6541;
            //DevType = TP56
            else if (path.Contains("2085"))
                DevType = (int)EN_DevType.TP5166B;
            //DevType = TP66i
            else if (path.Contains("2086"))
                DevType = (int)EN_DevType.TP1638E;
            //DevType = TP76i
            else if (path.Contains("2087"))
                DevType = (int)EN_DevType.TP8327;
            //DevType = TP76i
            else if (path.Contains("2088"))
                DevType = (int)EN_DevType.TP8327;
            //DevType = TP76E
            else if (path.Contains("2063"))
                DevType = (int)EN_DevType.TP6546;
            //DevType = TP86E
            else if (path.Contains("2062"))
                DevType = (int)EN_DevType.TP6540;
            //DevType = P series, 2 inch, 300 DPI
            else if (path.Contains("3101"))
                DevType = (int)EN_DevType.P;
            //DevType = P series, 2 inch, 203 DPI
            else if (path.Contains("3102"))
                DevType = (int)EN_DevType.P_203DPI;
            //DevType = K68
            else if (path.Contains("3103"))
                DevType = (int)EN_DevType.K68;
            //DevType = T43
            else if (path.Contains("3104"))
                DevType = (int)EN_DevType.T43;
            // Several patterns share a type. For example, 2073, 2076 and 2077 all give T50Pro, and
            // 202B, 202C, 2082, 2083 and 2084 all give TP6541.
            return DevType;
        }
        /// <summary>
        /// LP series
        /// </summary>
        /// <param name="devtype"></param>
        /// <returns></returns>
        public static bool IsLP(int devtype)
        {
            // The int is cast straight to EN_DevType, so any value outside these cases, 0
            // included, gives false. H816GR and H712W are counted in the LP family here.
            switch ((EN_DevType)devtype)
            {
                case EN_DevType.LP6400:
                case EN_DevType.LP5125:
                case EN_DevType.LP5185C:
                case EN_DevType.LP5185E:
                case EN_DevType.LP6185A:
                case EN_DevType.LP6185C:
                case EN_DevType.LP6245A:
                case EN_DevType.LP6245C:
                case EN_DevType.LP6245E:
                case EN_DevType.LP7120:
                case EN_DevType.LP7180:
                case EN_DevType.LP7240:
                case EN_DevType.LP7360:
                case EN_DevType.LP7365:
                case EN_DevType.LP5245C:
                case EN_DevType.LP5245E:
                case EN_DevType.H816GR:
                case EN_DevType.H712W:
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Gets the model name from the device id
        /// </summary>
        /// <param name="pid"></param>
        /// <returns></returns>
        public static string GetDevName(string pid)
        {
            // The empty string is the answer both for a null or empty argument and for a value
            // that matches nothing.
            string Model = "";

            if (string.IsNullOrEmpty(pid))
                return Model;

            // Unlike GetDevType, every pattern here carries the PID_ prefix, and the special pair
            // also needs VID_, so a bare product number without these prefixes gets no name.
            pid = pid.ToUpper();
            // The vendor-qualified 0055 pair returns at once, before the BP106T rule can claim
            // PID_0055.
            if (pid.Contains("PID_0055") && pid.Contains("VID_0471"))
            {
                Model = "GP-H430F";
                return Model;
            }
            // Three stages run in turn and each overwrites Model when it matches: this
            // PID_0055/PID_209B test, the BP chain, then the long chain. The last stage that
            // matches decides the name.
            if (pid.Contains("PID_0055") || pid.Contains("PID_209B"))
            {
                Model = "BP106T";
            }


            // Only PID_0106 to PID_0109 are named here, so a PID_0055 or PID_209B device keeps
            // BP106T unless the long chain also matches.
            if (pid.Contains("PID_0106"))
                Model = "BP106";
            else if (pid.Contains("PID_0107"))
                Model = "BP106T";
            else if (pid.Contains("PID_0108"))
                Model = "BP108";
            else if (pid.Contains("PID_0109"))
                Model = "BP108T";

            //DevType = TP80
            if (pid.Contains("PID_2029"))
                Model = "TP80";
            //DevType = TP66
            else if (pid.Contains("PID_0666"))
                Model = "TP66";
            //DevType = TP76i
            else if (pid.Contains("PID_202B"))
                Model = "TP76i";
            //DevType = TP76i
            else if (pid.Contains("PID_202C"))
                Model = "TP76i";
            //DevType = T50A
            else if (pid.Contains("PID_2070"))
                Model = "T50A";
            //DevType = T50 Max
            else if (pid.Contains("PID_2071"))
                Model = "T50 Max";
            //DevType = T50M Plus
            else if (pid.Contains("PID_2072"))
                Model = "T50M Plus";
            //DevType = T50 Pro
            else if (pid.Contains("PID_2073"))
                Model = "T50 Pro";
            //DevType = T50S
            else if (pid.Contains("PID_2074"))
                Model = "T50S";
            //DevType = T80S
            else if (pid.Contains("PID_2075"))
                Model = "T80S";
            //DevType = T50 Pro
            else if (pid.Contains("PID_2076"))
                Model = "T50 Pro";
            //DevType = T50i
            else if (pid.Contains("PID_2077"))
                Model = "T50i";
            //DevType = MP50
            else if (pid.Contains("PID_2064"))
                Model = "MP50";
            //DevType = ZJ50
            else if (pid.Contains("PID_2068"))
                Model = "ZJ50";
            //DevType = MP50 Pro
            else if (pid.Contains("PID_2065"))
                Model = "MP50 Pro";
            //DevType = MP50 Max
            else if (pid.Contains("PID_2066"))
                Model = "MP50 Max";
            //DevType = MP7640
            else if (pid.Contains("PID_2031"))
                Model = "MP7640";
            //DevType = MP7640M
            else if (pid.Contains("PID_2061"))
                Model = "MP7640M";
            //DevType = TP2000M
            else if (pid.Contains("PID_2060"))
                Model = "TP2000M";
            //DevType = TP2000
            else if (pid.Contains("PID_2038") || pid.Contains("PID_20AA"))
                Model = "TP2000";
            //DevType = LCP8150
            else if (pid.Contains("PID_2036"))
                Model = "LCP8150";
            //DevType = SP150
            else if (pid.Contains("PID_2037"))
                Model = "SP150";
            //DevType = SP350
            else if (pid.Contains("PID_2032"))
                Model = "SP350";
            //DevType = SP650
            else if (pid.Contains("PID_2033"))
                Model = "SP650";
            //DevType = SP350
            else if (pid.Contains("PID_203D"))
                Model = "SP350";
            //DevType = SP650
            else if (pid.Contains("PID_203E"))
                Model = "SP650";
            //DevType = SP650E
            else if (pid.Contains("PID_203F"))
                Model = "SP650E";
            //DevType = SP500
            else if (pid.Contains("PID_2024"))
                Model = "SP500";
            //DevType = SP300
            else if (pid.Contains("PID_2025"))
                Model = "SP300";
            //DevType = SP600
            else if (pid.Contains("PID_2026"))
                Model = "SP600";
            //DevType = SP850
            else if (pid.Contains("PID_2035"))
                Model = "SP850";
            //DevType = SP750
            else if (pid.Contains("PID_2034"))
                Model = "SP750";
            //DevType = PP323
            else if (pid.Contains("PID_2039"))
                Model = "PP323";
            //DevType = LP6400
            else if (pid.Contains("PID_2027"))
                Model = "LP6400";
            //DevType = LP6185A
            else if (pid.Contains("PID_203A"))
                Model = "LP6185A";
            //DevType = LP6245A
            else if (pid.Contains("PID_203B"))
                Model = "LP6245A";
            //DevType = LP6185C
            else if (pid.Contains("PID_2040"))
                Model = "LP6185C";
            //DevType = LP6245C
            else if (pid.Contains("PID_2041"))
                Model = "LP6245C";
            //DevType = LP6245E
            else if (pid.Contains("PID_2042"))
                Model = "LP6245E";
            //DevType = LP7120
            else if (pid.Contains("PID_2043"))
                Model = "LP7120";
            //DevType = LP7180
            else if (pid.Contains("PID_2045"))
                Model = "LP7180";
            //DevType = LP7240
            else if (pid.Contains("PID_2047"))
                Model = "LP7240";
            //DevType = LP7360
            else if (pid.Contains("PID_2049"))
                Model = "LP7360";
            //DevType = LP7365
            else if (pid.Contains("PID_204B"))
                Model = "LP7365";
            //DevType = LP5185C
            else if (pid.Contains("PID_2050"))
                Model = "LP5185C";
            //DevType = LP5185E
            else if (pid.Contains("PID_2051"))
                Model = "LP5185E";
            //DevType = LP5245C
            else if (pid.Contains("PID_2052"))
                Model = "LP5245C";
            //DevType = LP5245E
            else if (pid.Contains("PID_2053"))
                Model = "LP5245E";
            //DevType = H816GR
            else if (pid.Contains("PID_2055"))
                Model = "H816GR";
            //DevType = H712W
            else if (pid.Contains("PID_2058"))
                Model = "H712W";
            //DevType = LCP8320
            else if (pid.Contains("PID_203C"))
                Model = "LCP8320";
            //DevType = TP76i
            else if (pid.Contains("PID_202D"))
                Model = "TP76i";
            //DevType = TP80A
            else if (pid.Contains("PID_202E"))
                Model = "TP80A";
            //DevType = TP86A
            else if (pid.Contains("PID_202F"))
                Model = "TP86A";
            //DevType = TP80A
            else if (pid.Contains("PID_2080"))
                Model = "TP80A";
            //DevType = TP86A
            else if (pid.Contains("PID_2081"))
                Model = "TP86A";
            //DevType = TP76E
            else if (pid.Contains("PID_2082") || pid.Contains("PID_2063"))
                Model = "TP76E";
            //DevType = TP66i
            else if (pid.Contains("PID_2083"))
                Model = "TP66i";
            //DevType = TP90
            else if (pid.Contains("PID_2084"))
                Model = "TP90";
            //DevType = TP56
            else if (pid.Contains("PID_2085"))
                Model = "TP56";
            //DevType = TP66i
            else if (pid.Contains("PID_2086"))
                Model = "TP66i";
            //DevType = TP76i
            else if (pid.Contains("PID_2087"))
                Model = "TP76i";
            //DevType = TP76i
            else if (pid.Contains("PID_2088"))
                Model = "TP76i";
            //DevType = TP86E
            else if (pid.Contains("PID_2062"))
                Model = "TP86E";
            else if (pid.Contains("PID_3101"))
                Model = "P系列线号机";
            else if (pid.Contains("PID_3102"))
                Model = "P系列线号机";
            //DevType = K68
            else if (pid.Contains("PID_3103"))
                Model = "K68";
            else if (pid.Contains("PID_3104"))
                Model = "P系列线号机";
            else if (pid.Contains("PID_3105"))
                Model = "P系列线号机";
            else if (pid.Contains("PID_3106"))
                Model = "P系列线号机";
            // Several product IDs share one name: PID_3101, 3102, 3104, 3105 and 3106 all return
            // the same Chinese P-series label, and PID_2082 and PID_2063 both return TP76E.
            return Model;
        }

        /// <summary>
        /// Returns dots per millimetre rather than dots per inch. For example, 203 dpi / 25.4 ≈ 8
        /// and 300 dpi / 25.4 ≈ 11.8, which is why the _DPI_200 cases give 8 and the _DPI_300 cases
        /// give 11.8.
        /// </summary>
        public static float GetPrinterDPI(PrinterSeries PrinterSerie)
        {
            switch (PrinterSerie)
            {
                case PrinterSeries.MP:
                    // 12 dots per millimetre is about 305 dpi (12 × 25.4 = 304.8).
                    return 12f;
                // TP76i/TP66i
                case PrinterSeries.TP:
                    return 11.8f;
                // LCP8150
                case PrinterSeries.LCP:
                    return 11.8f;
                //SP350
                case PrinterSeries.SP:
                    return 11.8f;
                case PrinterSeries.TP2000:
                    return 11.8f;
                case PrinterSeries.T50:
                case PrinterSeries.T50Plus:
                case PrinterSeries.T50Pro:
                case PrinterSeries.T50S:
                    // The four T50 variants share the 8 dots-per-millimetre value.
                    return 8;
                // BP106
                case PrinterSeries.BP106:
                    return 8;
                // BP108
                case PrinterSeries.BP108:
                    return 12f;
                case PrinterSeries.MP50_DPI_200:
                    return 8;
                // MP50 
                case PrinterSeries.MP50_DPI_300:
                    return 11.8f;
                case PrinterSeries.G_DPI_200:
                    return 8f;
                case PrinterSeries.G_DPI_300:
                    return 11.8f;
                // Any series not listed falls back to the 200-dpi value of 8.
                default:
                    return 8f;
            }
        }

        /// <summary>
        /// Checks the families in the order LP, MP, TP, TP2000, LCP, SP and returns true at the
        /// first family that holds both types; false when no family holds both.
        /// </summary>
        public static bool IsEquality(int oldDevtype, int newDevtype)
        {
            // For example, two LP types both answer true here, so true is returned without testing
            // the other families.
            if (IsLP(oldDevtype) && IsLP(newDevtype))
                return true;

            if (IsMP(oldDevtype) && IsMP(newDevtype))
                return true;

            if (IsTP(oldDevtype) && IsTP(newDevtype))
                return true;

            if (IsTP2000(oldDevtype) && IsTP2000(newDevtype))
                return true;

            if (IsLCP(oldDevtype) && IsLCP(newDevtype))
                return true;

            if (IsSP(oldDevtype) && IsSP(newDevtype))
                return true;

            return false;
        }

        /// <summary>
        /// MP7640 / MP7640M
        /// </summary>
        /// <param name="devtype"></param>
        /// <returns></returns>
        public static bool IsMP(int devtype)
        {
            // Only MP7640 and MP7640M count, which GetDevType gives for 2031 and 2061; MP50L and
            // MP50S fall outside this family.
            switch ((EN_DevType)devtype)
            {
                case EN_DevType.MP7640:
                case EN_DevType.MP7640M:
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// TP series
        /// </summary>
        /// <param name="devtype"></param>
        /// <returns></returns>
        public static bool IsTP(int devtype)
        {
            // P (from pattern 3101) counts as TP here, while P_203DPI (from 3102) does not.
            switch ((EN_DevType)devtype)
            {
                case EN_DevType.TP6541:
                case EN_DevType.TP80:
                case EN_DevType.TP1638:
                case EN_DevType.P:
                case EN_DevType.TP6541L:
                case EN_DevType.TP1638A:
                case EN_DevType.TP1638B:
                case EN_DevType.TP5166B:
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// TP2000 / TP2000M
        /// </summary>
        /// <param name="devtype"></param>
        /// <returns></returns>
        public static bool IsTP2000(int devtype)
        {
            // TP2000 comes from patterns 2038 and 20AA, and TP2000M from 2060.
            switch ((EN_DevType)devtype)
            {
                case EN_DevType.TP2000:
                case EN_DevType.TP2000M:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// LCP 8150
        /// </summary>
        /// <param name="devtype"></param>
        /// <returns></returns>
        public static bool IsLCP(int devtype)
        {
            // LCP8150 comes from pattern 2036, and LCP8320 from 203C.
            switch ((EN_DevType)devtype)
            {
                case EN_DevType.LCP8150:
                case EN_DevType.LCP8320:
                    return true;
                default:
                    return false;
            }
        }

        
        /// <summary>
        /// t50/t80/t80s-203dpi
        /// </summary>
        /// <param name="devtype"></param>
        /// <returns></returns>
        public static bool IsT5080(int devtype)
        {
            // These members overlap with IsT80S, which accepts T80 and T80SPlus, so a T80 type
            // answers true to both checks.
            switch ((EN_DevType)devtype)
            {
                case EN_DevType.T50:
                case EN_DevType.T80:
                case EN_DevType.T80SPlus:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsT50PRO(int devtype)
        {
                // T50Pro is what GetDevType returns for 2073, 2076 and 2077, so all three answer
                // true; T50 itself is left to IsT5080.
                switch ((EN_DevType)devtype)
            {
                case EN_DevType.T50Pro:
                case EN_DevType.T50Plus:
                case EN_DevType.T50S:
                    return true;
                default:
                    return false;
            }
        }
        public static bool IsT80S(int devtype)
        {
            // This is a subset of IsT5080: T50 is the only type IsT5080 accepts that this check
            // rejects.
            switch ((EN_DevType)devtype)
            {
                case EN_DevType.T80:
                case EN_DevType.T80SPlus:
                    return true;
                default:
                    return false;
            }
        }

        
        /// <summary>
        /// SP series
        /// </summary>
        /// <param name="devtype"></param>
        /// <returns></returns>
        public static bool IsSP(int devtype)
        {
            // SP650 collects patterns 2033, 203E and 203F, and SP350 collects 2032 and 203D, so
            // each of those answers true here.
            switch ((EN_DevType)devtype)
            {
                case EN_DevType.SP150:
                case EN_DevType.SP300:
                case EN_DevType.SP350:
                case EN_DevType.SP650:
                case EN_DevType.SP500:
                case EN_DevType.SP600:
                case EN_DevType.SP750:
                case EN_DevType.SP850:
                    return true;
                default:
                    return false;
            }
        }

    }



}
