/*
 * Public contract of an ADAM-6000 module: network and firmware properties, channel counts,
 * per-channel input and relay access, and an event for input changes.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using CALBETOR.DeviceCommunicationLibrary.Devices;

namespace CALBETOR.DeviceCommunicationLibrary.Adam
{
    public interface IAdam6000 : IDevice
    {
        event EventHandler<AdamDigitalIOChangedEventArgs> DigitalInputChangedEvent;

        IPAddress IPAddress { get; }
        IPAddress DefaultGateway { get; }
        IPAddress SubnetAddress { get; }
        PhysicalAddress MacAddress { get; }
        string FirmwareVersion { get; }
        string ModelName { get; }
        int P2PPort { get; }
        int NumberOfDigitalInputs { get; }
        int NumberOfDigitalOutputs { get; }
        int NumberOfRelays { get; }

        /// <summary>
        /// Each Info method returns a new property-info object built from the device's own property
        /// object.
        /// </summary>
        GenericPropertyInfo<IPAddress> IPAddressInfo();
        GenericPropertyInfo<IPAddress> DefaultGatewayInfo();
        GenericPropertyInfo<IPAddress> SubnetAddressInfo();
        GenericPropertyInfo<PhysicalAddress> MacAddressInfo();
        StringPropertyInfo FirmwareVersionInfo();
        StringPropertyInfo ModelNameInfo();
        IntegerPropertyInfo P2PPortInfo();
        
        bool P2PMask(int channel);
        bool DigitalInputStatus(int channel);

        /// <summary>
        /// Reads every input over Modbus and raises DigitalInputChangedEvent for each channel whose
        /// value changed.
        /// </summary>
        void RetrieveDigitalInputStatus();

        void OpenRelay(int channel);
        void CloseRelay(int channel);
        /// <summary>
        /// closeRelay true closes the relay; OpenRelay passes false and CloseRelay passes true. A
        /// channel outside 0 to NumberOfRelays - 1 throws ArgumentOutOfRangeException.
        /// </summary>
        void ActivateCoil(int channel, bool closeRelay);
    }

}
