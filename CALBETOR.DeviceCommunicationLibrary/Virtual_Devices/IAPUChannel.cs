/*
 * Contract for one channel of a virtual device: its state, settings and communication status, fed
 * by XML elements passed to its update and raise methods.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace CALBETOR.DeviceCommunicationLibrary.Virtual_Devices
{
    public interface IAPUChannel
    {
        event System.EventHandler<StateChangedEventArgs> ChannelStateChangedEvent;
        event EventHandler<EventArgs> ConfigurationChangedEvent;
        event EventHandler<DetectionEventArgs> DetectionEvent;

        Dictionary<string, Dictionary<string, string>> Configuration { get; }
        bool IsCommunicating { get; }
        DateTime LastUpdate { get; }
        string Type { get; }
        string Name { get; }
        string State { get; }
        /// <summary>
        /// The indexer takes a setting name and returns a string dictionary, the same type as the
        /// inner values of Configuration.
        /// </summary>
        Dictionary<string, string> this[string settingName] { get; }

        //API
        void UpdateSettings();

        void RaiseDetection(XElement detection);
        void UpdateConfig(XElement xElement);
        void UpdateStatus(XElement xElement);
        void SetSetting(Dictionary<string, string> newValues);
        bool SupportsSetting(string settingName);
    }
}
