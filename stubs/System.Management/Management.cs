// Stand-in for Windows Management Instrumentation (System.Management), which answers only on Windows.
// It reads its devices from the folder named by USB_DEVICES_DIR, or from Linux's /sys/bus/usb/devices.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementBaseObject
    {
        private readonly string className;
        private readonly (string Name, string Value)[] properties;

        internal ManagementBaseObject(string className, params (string Name, string Value)[] properties)
        {
            this.className = className;
            this.properties = properties;
        }

        public object GetPropertyValue(string propertyName)
        {
            // A property that the row lacks gives null in this stub, unlike WMI, which throws a
            // ManagementException.
            return properties.FirstOrDefault(p => p.Name == propertyName).Value;
        }

        public override string ToString()
        {
            return className + "." + string.Join(",", properties.Select(p => p.Name + "=\"" + p.Value + "\""));
        }
    }

    public class ManagementObjectCollection : IEnumerable<ManagementBaseObject>, IDisposable
    {
        private readonly List<ManagementBaseObject> rows;

        internal ManagementObjectCollection(List<ManagementBaseObject> rows)
        {
            this.rows = rows;
        }

        public IEnumerator<ManagementBaseObject> GetEnumerator() => rows.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() { }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string className;

        public ManagementObjectSearcher(string queryString)
        {
            // Only the class name after From is kept, and any Where clause or property list is
            // ignored, unlike WMI, which filters and selects by the whole query.
            className = Regex.Match(queryString, @"\bFrom\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
        }

        /// <summary>
        /// One row for each subfolder, in ordinal order, that holds both idVendor and idProduct.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            var dir = Environment.GetEnvironmentVariable("USB_DEVICES_DIR") ?? "/sys/bus/usb/devices";
            var rows = new List<ManagementBaseObject>();
            var devices = Directory.Exists(dir) ? Directory.GetDirectories(dir) : new string[0];
            Array.Sort(devices, StringComparer.Ordinal);
            foreach (var device in devices)
            {
                string vid = Read(device, "idVendor"), pid = Read(device, "idProduct");
                if (vid == null || pid == null)
                    continue;
                var id = "USB\\VID_" + vid.ToUpperInvariant() + "&PID_" + pid.ToUpperInvariant() + "\\"
                    + (Read(device, "serial") ?? Path.GetFileName(device));
                rows.Add(new ManagementBaseObject(className,
                    ("DeviceID", id), ("PNPDeviceID", id), ("Description", Read(device, "product"))));
            }
            return new ManagementObjectCollection(rows);
        }

        private static string Read(string device, string attribute)
        {
            var path = Path.Combine(device, attribute);
            return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
        }

        public void Dispose() { }
    }
}
