/*
 * Contract for counting, finding and checking connected USB devices by product and vendor IDs or
 * by a name fragment, listing hub devices, and writing that list to an INI file.
 */
using System.Collections.Generic;
using System.Management;

namespace Intel.GALDETRO.Hardware.Usb
{
    public interface IUsbDevices
    {
        void Open(object param);
        void Close();
        int GetNumberOfConnectedDevices(string pid, string vid);
        int GetNumberOfConnectedDevices(string deviceName);
        bool IsDeviceConnected(string pid, string vid);
        List<ManagementBaseObject> GetConnectedDevices(string pid, string vid);
        List<ManagementBaseObject> GetConnectedDevices(string deviceName);
        List<USBDeviceInfo> GetUSBDevices();
        void ToIni(string file);
    }
}
