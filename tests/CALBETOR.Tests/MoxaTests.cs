using System;
using System.Net;
using CALBETOR.DeviceCommunicationLibrary.Devices;
using CALBETOR.DeviceCommunicationLibrary.MOXA;
using CALBETOR.DeviceSDK.Connect;
using CALBETOR.DeviceSDK.Input;
using CALBETOR.DeviceSDK.MOXA;
using Xunit;

namespace CALBETOR.Tests
{
    /// <summary>
    /// MoxaIoLogic against an ioLogik E1K module simulated at 127.0.0.1.
    /// </summary>
    public class MoxaTests : IDisposable
    {
        private readonly MXIO_CS.Module m_Module = MXIO_CS.AddModule("127.0.0.1");
        private readonly MoxaIoLogic m_Moxa = new MoxaIoLogic(new DeviceUID("moxa", "127.0.0.1"), IPAddress.Loopback);

        public void Dispose()
        {
            m_Moxa.Disconnect();
            MXIO_CS.RemoveModule("127.0.0.1");
        }

        [Fact]
        public void ConnectCountsChannelsAndReadsInputs()
        {
            m_Module.IOModes = 0xF0; // DIO 4-7 are outputs
            // Bits 2 and 8 are set (0x004 | 0x100), so inputs 2 and 8 read true and input 3 reads
            // false.
            m_Module.DI = 0x104;
            m_Moxa.Connect();

            Assert.Equal(12, m_Moxa.NumberOfDigitalInputs);
            Assert.Equal(4, m_Moxa.NumberOfDigitalOutputs);
            Assert.True(m_Moxa.ReadInput(2));
            Assert.False(m_Moxa.ReadInput(3));
            Assert.True(m_Moxa.ReadInput(8));
        }

        [Fact]
        public void DeviceReadOfAMissingInputThrows()
        {
            // The SDK device, as the factory's broadcast scan (never run in a test) wraps the module.
            var device = (IDigitalInputDevice)Activator.CreateInstance(typeof(MoxaIOE1kDeviceFactory).Assembly.GetType("CALBETOR.DeviceSDK.MOXA.MoxaIOE1KDevice"), m_Moxa);
            ((INetConnectDevice)device).NetConnect();

            // NumberOfDigitalInputs is one past the last valid index, so reading it must throw.
            Assert.Throws<InvalidOperationException>(() => device.ReadDigitalInput(device.NumberOfDigitalInputs));
        }

        [Fact]
        public void SetOutputThenReadOutput()
        {
            m_Module.Type = 4625; // E1211, 16 DO
            m_Moxa.Connect();

            m_Moxa.SetOutput(0, true);
            m_Moxa.SetOutput(9, true);
            // Setting outputs 0 and 9 sets bits 0 and 9: 0x001 | 0x200 = 0x201.
            Assert.Equal(0x201u, m_Module.DO);
            Assert.True(m_Moxa.ReadOutput(0));
            Assert.True(m_Moxa.ReadOutput(9));
            // Clearing output 0 leaves bit 9 set.
            m_Moxa.SetOutput(0, false);
            Assert.False(m_Moxa.ReadOutput(0));
            Assert.True(m_Moxa.ReadOutput(9));
        }
    }
}
