/*
 * Read-only record of one USB device's ID, Plug and Play ID and description; its values are set
 * only by the constructor.
 */
namespace Intel.GALDETRO.Hardware.Usb
{
    public class USBDeviceInfo
    {
        public USBDeviceInfo(string deviceID, string pnpDeviceID, string description)
        {
            this.DeviceID = deviceID;
            this.PnpDeviceID = pnpDeviceID;
            this.Description = description;
        }

        public string DeviceID { get; private set; }
        public string PnpDeviceID { get; private set; }
        public string Description { get; private set; }
    }
}
