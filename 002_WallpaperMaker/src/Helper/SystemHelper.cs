/*
 * Builds a machine identifier by joining WMI values: processor IDs, then baseboard serial numbers,
 * then physical media serial numbers. Each part loops over every instance of its WMI class and
 * appends its value, skipping nulls. Machines with several processors or disks therefore
 * contribute several values, in enumeration order.
 */
using System.Management;

namespace Wallpaper.Maker.Helper
{
    public class SystemHelper
    {
        public static string GetId()
        {
            // The parts are joined without separators. If every query returns nothing or only
            // nulls, the identifier is an empty string.
            return GetCpuId() + GetMbId() + GetHdId();
        }

        private static string GetCpuId()
        {
            var cimobject1 = new ManagementClass("win32_Processor");
            var moc1 = cimobject1.GetInstances();
            string id = "";

            foreach (var o in moc1)
            {
                var mo = (ManagementObject) o;
                object PROCESSOR_ID = mo.Properties["Processorid"].Value;

                id += PROCESSOR_ID == null ? "" : PROCESSOR_ID.ToString();
            }

            return id;
        }

        private static string GetMbId()
        {
            var id = "";
            var objCIM = new ManagementClass("Win32_BaseBoard");
            var objCol = objCIM.GetInstances();

            foreach (var o in objCol)
            {
                var mo = (ManagementObject) o;
                object SERIAL_ID = mo.Properties["SerialNumber"].Value;
                id += SERIAL_ID == null ? "" : SERIAL_ID.ToString();
            }

            return id;
        }

        private static string GetHdId()
        {
            string id = "";

            var objCIM = new ManagementClass("Win32_PhysicalMedia");
            var objCol = objCIM.GetInstances();

            foreach (var o in objCol)
            {
                var mo = (ManagementObject) o;
                object SERIAL_ID = mo.Properties["SerialNumber"].Value;

                // Only disk serials are trimmed of surrounding whitespace; processor and board
                // values are appended as returned.
                id += SERIAL_ID == null ? "" : SERIAL_ID.ToString().Trim();
            }

            return id;
        }
    }
}
