/*
 * Fills in the display names of an Adam6000's standard properties. It also sets the P2P port
 * property's default value, access and range, then hands back the same device it was given.
 */
using CALBETOR.DeviceCommunicationLibrary.Devices;
using System;

namespace CALBETOR.DeviceCommunicationLibrary.Adam
{
    public class Adam6000Builder
    {
        public Adam6000 InitializeAdamDevice(Adam6000 device)
        {
            //Setup the properties for an Adam6000
            //Configure the Standard Properties:
            device.NameProperty.Name = "Name";
            device.DescriptionProperty.Name = "Description";
            device.IPAddressProperty.Name = "IP Address";
            device.DefaultGatewayProperty.Name = "Default Gateway";
            device.SubnetAddressProperty.Name = "Subnet Address";
            device.MacAddressProperty.Name = "MAC Address";
            device.FirmwareVersionProperty.Name = "Firmware Version";
            device.ModelNameProperty.Name = "Model Name";

            //Set up properties that require advanced/expert knowledge:
            device.P2PPortProperty.Name = "P2P Port";
            // 1025 matches the preferred P2P port that AdamSupervisor starts its UDP server on.
            device.P2PPortProperty.DefaultValue = 1025;
            device.P2PPortProperty.Access = PropertyAccess.ReadWrite;
            // 0 to 65535 spans the whole range a 16-bit UDP port number can take.
            device.P2PPortProperty.MinValue = 0;
            device.P2PPortProperty.MaxValue = 65535;

            // AdamSupervisor ignores this return value; the device is changed in place.
            return device;
        }
    } 
}
