/*
 * Tests UsbDevicesHost through IUsbDevices against a fake device tree: device listing, INI export,
 * and lookup by name and by ID pair, plus IniControl's in-place edits. The constructor builds
 * three device folders and one interface folder in a fresh temp folder. It then points
 * USB_DEVICES_DIR, which the stub searcher reads, at that folder. xUnit makes a new instance for
 * each test, so every test starts from this same tree, and Dispose removes it.
 */
using System;
using System.IO;
using System.Linq;
using Intel.GALDETRO.Formats.Ini;
using Xunit;

namespace Intel.GALDETRO.Hardware.Usb.Tests
{
    /// <summary>
    /// Every test that sets the process-wide USB_DEVICES_DIR stays in this class, so none run at once.
    /// </summary>
    public class UsbDevicesHostTests : IDisposable
    {
        /// <summary>
        /// The random name gives each test instance its own folder under the temp path.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly IUsbDevices usb = new UsbDevicesHost();

        public UsbDevicesHostTests()
        {
            // This device has a serial, so its ID ends in ABC123. The next one has none, so its ID
            // ends in its folder name, 1-2. The third has no product file, so its Description is
            // null.
            Device("1-1", "046d", "c52b", "USB Receiver", "ABC123");
            // This folder lacks idVendor and idProduct, so the searcher skips it, and it must not
            // appear as a device.
            Directory.CreateDirectory(Path.Combine(dir, "1-1:1.0"));
            Device("1-2", "0781", "5567", "Cruzer Blade", null);
            Device("2-1", "1d6b", "0002", null, null);
            Environment.SetEnvironmentVariable("USB_DEVICES_DIR", dir);
        }

        public void Dispose() => Directory.Delete(dir, true);

        private void Device(string name, string vid, string pid, string product, string serial)
        {
            var path = Directory.CreateDirectory(Path.Combine(dir, name)).FullName;
            // The trailing newline copies the sysfs file format, and the stub trims it off when it
            // reads.
            File.WriteAllText(Path.Combine(path, "idVendor"), vid + "\n");
            File.WriteAllText(Path.Combine(path, "idProduct"), pid + "\n");
            if (product != null) File.WriteAllText(Path.Combine(path, "product"), product + "\n");
            if (serial != null) File.WriteAllText(Path.Combine(path, "serial"), serial + "\n");
        }

        [Fact]
        public void GetUSBDevicesListsDevicesButNotInterfaces()
        {
            var devices = usb.GetUSBDevices();
            // The expected order follows the ordinal sort of the folder names 1-1, 1-2 and 2-1.
            // The lowercase hex from the files appears uppercased.
            var ids = new[] { @"USB\VID_046D&PID_C52B\ABC123", @"USB\VID_0781&PID_5567\1-2", @"USB\VID_1D6B&PID_0002\2-1" };
            Assert.Equal(ids, devices.Select(d => d.DeviceID));
            Assert.Equal(ids, devices.Select(d => d.PnpDeviceID));
            Assert.Equal(new[] { "USB Receiver", "Cruzer Blade", null }, devices.Select(d => d.Description));
        }

        [Fact]
        public void ToIniWritesOneSectionPerDevice()
        {
            var ini = Path.Combine(dir, "devices.ini");
            usb.ToIni(ini);
            // The device without a product gets an empty value, as in Description=.
            Assert.Equal(new[]
            {
                "[DEVICE0]", @"DeviceID=USB\VID_046D&PID_C52B\ABC123", @"PnpDeviceID=USB\VID_046D&PID_C52B\ABC123", "Description=USB Receiver",
                "[DEVICE1]", @"DeviceID=USB\VID_0781&PID_5567\1-2", @"PnpDeviceID=USB\VID_0781&PID_5567\1-2", "Description=Cruzer Blade",
                "[DEVICE2]", @"DeviceID=USB\VID_1D6B&PID_0002\2-1", @"PnpDeviceID=USB\VID_1D6B&PID_0002\2-1", "Description=",
            }, File.ReadAllLines(ini));
        }

        [Fact]
        public void IniWriteValueChangesOnlyItsOwnSection()
        {
            var ini = Path.Combine(dir, "rule.ini");
            // "B" must find "[b]" because section names ignore case. The existing key is replaced
            // in place. The new key goes after Other=3 and before the blank line. The comment line
            // and sections A and C stay as they were.
            File.WriteAllLines(ini, new[] { "; kept", "[A]", "key=1", "[b]", "key=2", "Other=3", "", "[C]", "key=4" });
            IniControl.IniWriteValue(ini, "B", "key", "5");
            IniControl.IniWriteValue(ini, "B", "New", "6");
            Assert.Equal(new[] { "; kept", "[A]", "key=1", "[b]", "key=5", "Other=3", "New=6", "", "[C]", "key=4" }, File.ReadAllLines(ini));
        }

        [Fact]
        public void DevicesAreFoundByOrdinalName()
        {
            Assert.Equal(1, usb.GetNumberOfConnectedDevices("Receiver"));
            Assert.Equal(@"USB\VID_046D&PID_C52B\ABC123", usb.GetConnectedDevices("Receiver").Single().GetPropertyValue("DeviceID"));
            // Name lookup is case-sensitive: "Receiver" matches "USB Receiver", but "receiver"
            // matches nothing.
            Assert.Equal(0, usb.GetNumberOfConnectedDevices("receiver"));
            Assert.Empty(usb.GetConnectedDevices("receiver"));
        }

        [Fact]
        public void DevicesAreFoundByProductAndVendorId()
        {
            Assert.True(usb.IsDeviceConnected("C52B", "046D"));
            // Swapping the two IDs still finds the device.
            Assert.True(usb.IsDeviceConnected("046D", "C52B"));
            // IDs taken from two different devices must not match.
            Assert.False(usb.IsDeviceConnected("C52B", "0781"));
            Assert.Equal(1, usb.GetNumberOfConnectedDevices("5567", "0781"));
            Assert.Equal(@"USB\VID_0781&PID_5567\1-2", usb.GetConnectedDevices("5567", "0781").Single().GetPropertyValue("DeviceID"));
        }
    }
}
