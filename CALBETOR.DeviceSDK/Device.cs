/*
 * Defines the base contract shared by SDK devices: a name, a description and an operation timeout.
 * It also defines a composite form that holds child devices and finds one by predicate.
 */
using System.Collections.Generic;
using CALBETOR.DeviceCommunicationLibrary.Devices;


namespace CALBETOR.DeviceSDK
{
    public interface IGeneralDevice
    {       
        string Name { get;}
        string Description { get;}
        int OperationTimeout_ms { get; set; }
    }

    public interface ICompositeDevice : IGeneralDevice
    {
        event System.EventHandler<DeviceCollectionChangedEventArgs> SubDevicesCollectionChangedEvent;

        IList<IGeneralDevice> ChildDevices { get;}

        int NumberOfChildren { get;}
        IGeneralDevice GetChild(System.Func<IGeneralDevice, bool> predicate);
    }
    
}
