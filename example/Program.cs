/*
 * Command-line demo that opens the USB device host, prints every listed device, saves the list as
 * INI, and then reports the devices matched by the two IDs and by the name. A wrong argument count
 * prints usage and exits with 2.
 */
using System;
using Intel.GALDETRO.Hardware.Usb;

if (args.Length != 4)
{
    Console.Error.WriteLine("usage: Example <ini file> <pid> <vid> <device name>");
    return 2;
}
// The product ID comes before the vendor ID, both here and in the calls below.
string ini = args[0], pid = args[1], vid = args[2], name = args[3];

IUsbDevices usb = new UsbDevicesHost();
usb.Open(null);
foreach (var device in usb.GetUSBDevices())
{
    Console.WriteLine($"{device.DeviceID} {device.PnpDeviceID} {device.Description}");
}
usb.ToIni(ini);
Console.WriteLine($"IsDeviceConnected({pid}, {vid}): {usb.IsDeviceConnected(pid, vid)}");
Console.WriteLine($"GetNumberOfConnectedDevices({pid}, {vid}): {usb.GetNumberOfConnectedDevices(pid, vid)}");
foreach (var device in usb.GetConnectedDevices(pid, vid))
{
    Console.WriteLine(device);
}
Console.WriteLine($"GetNumberOfConnectedDevices({name}): {usb.GetNumberOfConnectedDevices(name)}");
foreach (var device in usb.GetConnectedDevices(name))
{
    Console.WriteLine(device);
}
usb.Close();
return 0;
