/*
 * Reads USB information through Windows Management Instrumentation. GetUSBDevices lists
 * Win32_USBHub entries and caches them, and ToIni writes that cache to an INI file, querying first
 * if nothing is cached yet. The count, presence and lookup methods each run a fresh
 * Win32_USBControllerDevice query and keep entries whose string form contains the given text, with
 * nothing cached between calls.
 */
using System;
using System.Collections.Generic;
using System.Management;
using Intel.GALDETRO.Formats.Ini;

namespace Intel.GALDETRO.Hardware.Usb
{
    public class UsbDevicesHost: IUsbDevices
    {
        /// <summary>
        /// Last result of GetUSBDevices; it stays null until that method first runs, and ToIni
        /// reads it without refreshing it.
        /// </summary>
        private List<USBDeviceInfo> usbDevices;
        public List<USBDeviceInfo> GetUSBDevices()
        {
            List<USBDeviceInfo> devices = new List<USBDeviceInfo>();
            ManagementObjectCollection collection;
            using (var searcher = new ManagementObjectSearcher(@"Select * From Win32_USBHub"))
                collection = searcher.Get();
            
            using (collection)
            foreach (var device in collection)
            {
                // Each property value is cast to string, so a property with no value gives null in
                // the record.
                devices.Add(new USBDeviceInfo(
                (string)device.GetPropertyValue("DeviceID"),
                (string)device.GetPropertyValue("PNPDeviceID"),
                (string)device.GetPropertyValue("Description"))
                );
            }

            // Every call replaces the cache, so a later ToIni writes this newest list.
            usbDevices = devices;
            return devices;
        }

        public void ToIni(string file)
        {
            // A query runs only when nothing is cached; a list read earlier, even an empty one, is
            // written as it is.
            if (usbDevices == null)
            {
                GetUSBDevices();
            }

            // Devices go into sections DEVICE0, DEVICE1 and so on, by list position, each with
            // DeviceID, PnpDeviceID and Description keys.
            for (int i = 0; i < usbDevices.Count; ++i)
            {
                IniControl.IniWriteValue(file, "DEVICE"+i, "DeviceID", usbDevices[i].DeviceID);
                IniControl.IniWriteValue(file, "DEVICE" + i, "PnpDeviceID", usbDevices[i].PnpDeviceID);
                IniControl.IniWriteValue(file, "DEVICE" + i, "Description", usbDevices[i].Description);
            }
        }

        /// <summary>
        /// Counts controller-device entries whose string form contains deviceName, using a
        /// case-sensitive substring test; an empty name matches and counts every entry.
        /// </summary>
        public int GetNumberOfConnectedDevices(string deviceName)
        {
            int devs = 0;
            try
            {
                using (var searcher = new ManagementObjectSearcher(@"Select * From Win32_USBControllerDevice"))
                    using(var collection = searcher.Get())
                    {
                            foreach (var usb in collection)
                            {
                                // Convert.ToString gives the text form of the management object,
                                // and all matching in this class runs against that text.
                                var myItemString = Convert.ToString(usb);
                                if (myItemString.Contains(deviceName))
                                {
                                    ++devs;
                                }
                            }
                    }
                return devs;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Counts entries that contain both pid and vid anywhere in their text, in either order;
        /// for example, an entry containing VID_ABCD&amp;PID_1234 counts for pid 1234 and vid ABCD.
        /// </summary>
        public int GetNumberOfConnectedDevices(string pid, string vid)
        {
            int devs = 0;
            try
            {
                using (var searcher = new ManagementObjectSearcher(@"Select * From Win32_USBControllerDevice"))
                    using(var collection = searcher.Get())
                    {
                        foreach (var usb in collection)
                        {
                            string myItemString = Convert.ToString(usb);
                            // Both tests are plain substring checks, so a short pid such as 12
                            // also matches an entry that has 12 anywhere else in its text.
                            if (myItemString.Contains(pid) && myItemString.Contains(vid))
                            {
                                ++devs;
                            }
                        }
                    }
                return devs;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Uses the same test as the pid and vid count but returns at the first match, so the
        /// result is true exactly when that count would be above zero.
        /// </summary>
        public bool IsDeviceConnected(string pid, string vid)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(@"Select * From Win32_USBControllerDevice"))
                    using (var collection = searcher.Get())
                    {
                        foreach (var usb in collection)
                        {
                            string myItemString = Convert.ToString(usb);
                            if (myItemString.Contains(pid) && myItemString.Contains(vid))
                            {
                                return true;
                            }
                        }
                    }
                return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the matching management objects themselves, in query order; an empty list means
        /// nothing matched.
        /// </summary>
        public List<ManagementBaseObject> GetConnectedDevices(string pid, string vid)
        {
            var devices = new List<ManagementBaseObject>();
            try
            {
                using (var searcher = new ManagementObjectSearcher(@"Select * From Win32_USBControllerDevice"))
                    using(var collection = searcher.Get())
                    {
                        foreach (var usb in collection)
                        {
                            var myItemString = Convert.ToString(usb);
                            if (myItemString.Contains(pid) && myItemString.Contains(vid))
                            {
                                devices.Add(usb);
                            }
                        }
                    }
                return devices;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Name-based form of the lookup above, using the same substring test as the name-based
        /// count.
        /// </summary>
        public List<ManagementBaseObject> GetConnectedDevices(string deviceName)
        {
            var devices = new List<ManagementBaseObject>();
            try
            {
                using (var searcher = new ManagementObjectSearcher(@"Select * From Win32_USBControllerDevice"))
                    using(var collection = searcher.Get())
                    {
                        foreach (var usb in collection)
                        {
                            var myItemString = Convert.ToString(usb);
                            if (myItemString.Contains(deviceName))
                            {
                                devices.Add(usb);
                            }
                        }
                    }
                return devices;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #region IUsbDevices members
        /// <summary>
        /// Both methods are empty, so every query works without Open being called first, and Close
        /// has nothing to release.
        /// </summary>
        public void Open(object param) { }
        public void Close() { }
        #endregion IUsbDevices members
    }
}
