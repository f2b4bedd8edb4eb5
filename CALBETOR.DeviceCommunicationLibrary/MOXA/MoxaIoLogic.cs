using System;
using System.Linq;
using System.Text;
using System.Net;

using CALBETOR.DeviceCommunicationLibrary.Devices;
using CALBETOR.UtilitiesLibrary.IO.Logging;

namespace CALBETOR.DeviceCommunicationLibrary.MOXA
{
    /// <summary>
    /// Defines the Moxa ioLogic device.  
    /// </summary>
    public class MoxaIoLogic : Device
    {
        private int[] m_ConnectionHandle;

        public IPAddress IPAddr { get; private set; }
        public int NumberOfDigitalInputs { get; private set; }
        public int NumberOfDigitalOutputs { get; private set; }

        //MOXA DLL specific settings
        public const ushort DEFAULT_MODBUS_PORT = 502;
        public const ushort DO_SAFE_MODE_VALUE_OFF = 0;
        public const ushort DO_SAFE_MODE_VALUE_ON = 1;
        public const ushort DO_SAFE_MODE_VALUE_HOLD_LAST = 2;

        public const ushort DI_DIRECTION_DI_MODE = 0;
        public const ushort DI_DIRECTION_COUNT_MODE = 1;

        public const ushort DO_DIRECTION_DO_MODE = 0;
        public const ushort DO_DIRECTION_PULSE_MODE = 1;

        public const ushort TRIGGER_TYPE_LO_2_HI = 0;
        public const ushort TRIGGER_TYPE_HI_2_LO = 1;
        public const ushort TRIGGER_TYPE_BOTH = 2;

        //The following offsets are used in the Get/SetDeviceProperty functions.
        public const int IP_INDEX = 0x00;
        public const int MAC_INDEX = 0x04;

        /// <summary>
        /// Initializes a new instance of the <see cref="MoxaIoLogic"/> class.
        /// </summary>
        /// <param name="uid">The uid.</param>
        /// <param name="ip">The ip of the moxa device.</param>
        public MoxaIoLogic(DeviceUID uid, IPAddress ip) : base(uid)
        {
            //The DLL seg faults if you try to call it without initializing it first.
            MXIO_CS.MXEIO_Init();
            IPAddr = ip;
            // A one-element array is used because the MXIO call returns the connection handle
            // through an array argument.
            m_ConnectionHandle = new int[1];
            this.OperationTimeout_ms = CALBETORConstants.DefaultOperationTimeout_ms;
        }

        #region Device Methods (implemented)

        /// <summary>
        /// Creates the device's connection.
        /// </summary>
        /// <exception cref="System.Exception">Thrown if connection fails.</exception>
        public override void Connect()
        {
            ushort[] usModuleType = new ushort[1];

            // An empty password is passed as bytes, the same way the IP address is.
            int iReturn = MXIO_CS.MXEIO_E1K_Connect(Encoding.UTF8.GetBytes(IPAddr.ToString()), DEFAULT_MODBUS_PORT,
                 (uint)this.OperationTimeout_ms, m_ConnectionHandle, Encoding.UTF8.GetBytes(""));
            if (iReturn != MXIO_CS.MXIO_OK)
            {
                throw new Exception(MoxaIoLogic.CheckErr(iReturn, "Connect"));
            }

            iReturn = MXIO_CS.MXIO_GetModuleType(m_ConnectionHandle[0], 0, usModuleType);
            if (iReturn != MXIO_CS.MXIO_OK)
            {
                // The connection made above is closed again.
                MXIO_CS.MXEIO_Disconnect(m_ConnectionHandle[0]);
                throw new Exception(MoxaIoLogic.CheckErr(iReturn, "Connect - GetModuleType"));
            }

            switch (usModuleType[0])
            {
                // Both 4625 and 4626 are module type codes reported by MXIO_GetModuleType.
                case 4625: // 16 DO
                    NumberOfDigitalInputs = 0;
                    NumberOfDigitalOutputs = 16;
                    break;
                case 4626: // 8DIO
                    // The 8-channel module starts with 8 inputs and 0 outputs, but GetNumberOfIO
                    // adds to both counts. After it runs the counts total 16, not 8.
                    NumberOfDigitalInputs = 8;
                    NumberOfDigitalOutputs = 0;
                    GetNumberOfIO(8);
                    break;
                default:
                    // For any other module type both counts stay 0, so every Read and Set call
                    // below throws an index error.
                    NumberOfDigitalInputs = 0;
                    NumberOfDigitalOutputs = 0;
                    break;
            }

            this.DeviceStatus = DeviceStatuses.Connected;
        }

        /// <summary>
        /// Destroys the device's connection.
        /// </summary>
        public override void Disconnect()
        {
            // The status is marked Disconnected before the native disconnect call, so it changes
            // even if that call fails.
            this.DeviceStatus = DeviceStatuses.Disconnected;
            MXIO_CS.MXEIO_Disconnect(m_ConnectionHandle[0]);
        }

        /// <summary>
        /// Pings the device.
        /// </summary>
        public override void Ping()
        {
        }
        #endregion

        #region Device Methods (unimplmented)
        /// <summary>
        /// Retrieves the standard properties.
        /// </summary>
        /// <exception cref="System.NotImplementedException"></exception>
        public override void RetrieveStandardProperties()
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Moxa Specific Methods

        /// <summary>
        /// Reads the digital input.  Index is from 0-7.
        /// </summary>
        /// <param name="indexOfInput">The index of input.</param>
        /// <returns>Digital input value.</returns>
        /// <exception cref="System.Exception">Thrown if read fails.</exception>
        public Boolean ReadInput(int indexOfInput)
        {
            // This throws before any native call when the index is beyond the channel count found
            // at Connect.
            if (indexOfInput < 0 || indexOfInput >= this.NumberOfDigitalInputs)
                throw new InvalidOperationException("Index out of Range!");
            
            uint[] pulValue = new uint[1];
            // The third argument is a channel count (index + 1) starting from channel 0. The
            // input's bit is then tested in the returned mask.
            int iReturn = MXIO_CS.E1K_DI_Reads(m_ConnectionHandle[0], 0, (byte)(indexOfInput + 1), pulValue);
            if (iReturn != MXIO_CS.MXIO_OK)
            {
                throw new Exception(MoxaIoLogic.CheckErr(iReturn, "ReadInput"));
            }
            return (pulValue[0] & (1 << (indexOfInput))) != 0;
        }
        
        /// <summary>
        /// Reads the digital output. Index is from 0-7.
        /// </summary>
        /// <param name="indexOfOutput">The index of output.</param>
        /// <returns>Digital output value.</returns>
        /// <exception cref="System.Exception">Thrown if read fails.</exception>
        public Boolean ReadOutput(int indexOfOutput)
        {
            if (indexOfOutput < 0 || indexOfOutput >= this.NumberOfDigitalOutputs)
                throw new InvalidOperationException("Index out of Range!");
            uint[] pulValue = new uint[1];
            // As in ReadInput, the count is index + 1 channels from channel 0.
            int iReturn = MXIO_CS.E1K_DO_Reads(m_ConnectionHandle[0], 0, (byte)(indexOfOutput + 1), pulValue);
            if (iReturn != MXIO_CS.MXIO_OK)
            {
                throw new Exception(MoxaIoLogic.CheckErr(iReturn, "ReadOutput"));
            }
            return (pulValue[0] & (1 << (indexOfOutput))) != 0;
        }
        
        /// <summary>
        /// Sets the output.  Index is from 0-7.
        /// </summary>
        /// <param name="indexOfOutput">The index of output.</param>
        /// <param name="newValue">New value of the output.</param>
        /// <exception cref="System.Exception">
        /// Thrown if read called fails
        /// or 
        /// write call fails.
        /// </exception>
        public void SetOutput(int indexOfOutput, Boolean newValue)
        {
            if (indexOfOutput < 0 || indexOfOutput >= this.NumberOfDigitalOutputs)
                throw new InvalidOperationException("Index out of Range!");
            uint[] pulValue = new uint[1];
            // This is a read-modify-write: the current output mask is read so that only the chosen
            // bit changes. Another writer between the read and the write can be overwritten.
            int iReturn = MXIO_CS.E1K_DO_Reads(m_ConnectionHandle[0], 0, (byte)(indexOfOutput + 1), pulValue);
            if (iReturn != MXIO_CS.MXIO_OK)
            {
                throw new Exception(MoxaIoLogic.CheckErr(iReturn, "SetOutput - Read"));
            }

            if (newValue == true)
            {
                pulValue[0] |= (uint)(1 << (indexOfOutput));
            }
            else
            {
                pulValue[0] &= (uint)~(1 << (indexOfOutput));
            }

            // The whole mask is written back, so other outputs in range are rewritten with the
            // values just read.
            iReturn = MXIO_CS.E1K_DO_Writes(m_ConnectionHandle[0], 0, (byte)(indexOfOutput + 1), pulValue[0]);
            if (iReturn != MXIO_CS.MXIO_OK)
            {
                throw new Exception(MoxaIoLogic.CheckErr(iReturn, "SetOutput - Write"));
            }
        }

        /// <summary>
        /// Checks the returned error.
        /// </summary>
        /// <param name="returnValue">The return value to check.</param>
        /// <param name="NameOfFunctionThatFailed">The function name that failed.</param>
        /// <returns>Returns a developer readable string stating if the function completed successfully 
        /// or if there is any errors.</returns>
        public static string CheckErr(int returnValue, string NameOfFunctionThatFailed)
        {
            string message = "MXIO_OK";
            if (returnValue != MXIO_CS.MXIO_OK)
            {
                switch (returnValue)
                {
                    //
                    //Modbus ERROR
                    //
                    case 1001:
                        message = "ILLEGAL_FUNCTION";
                        break;
                    case 1002:
                        message = "ILLEGAL_DATA_ADDRESS";
                        break;
                    case 1003:
                        message = "ILLEGAL_DATA_VALUE";
                        break;
                    case 1004:
                        message = "SLAVE_DEVICE_FAILURE";
                        break;
                    case 1006:
                        message = "SLAVE_DEVICE_BUSY";
                        break;

                    //
                    // Ethernet I/O
                    //
                    case 2001:
                        message = "EIO_TIME_OUT";
                        break;
                    case 2002:
                        message = "EIO_INIT_SOCKETS_FAIL";
                        break;
                    case 2003:
                        message = "EIO_CREATING_SOCKET_ERROR";
                        break;
                    case 2004:
                        message = "EIO_RESPONSE_BAD";
                        break;
                    case 2005:
                        message = "EIO_SOCKET_DISCONNECT";
                        break;
                    case 2006:
                        message = "PROTOCOL_TYPE_ERROR";
                        break;

                    //
                    // Serial I/O
                    //
                    case 3001:
                        message = "SIO_OPEN_FAIL";
                        break;
                    case 3002:
                        message = "SIO_TIME_OUT";
                        break;
                    case 3003:
                        message = "SIO_CLOSE_FAIL";
                        break;
                    case 3004:
                        message = "SIO_PURGE_COMM_FAIL";
                        break;
                    case 3005:
                        message = "SIO_FLUSH_FILE_BUFFERS_FAIL";
                        break;
                    case 3006:
                        message = "SIO_GET_COMM_STATE_FAIL";
                        break;
                    case 3007:
                        message = "SIO_SET_COMM_STATE_FAIL";
                        break;
                    case 3008:
                        message = "SIO_SETUP_COMM_FAIL";
                        break;
                    case 3009:
                        message = "SIO_SET_COMM_TIME_OUT_FAIL";
                        break;
                    case 3010:
                        message = "SIO_CLEAR_COMM_FAIL";
                        break;
                    case 3011:
                        message = "SIO_RESPONSE_BAD";
                        break;
                    case 3012:
                        message = "SIO_TRANSMISSION_MODE_ERROR";
                        break;

                    //
                    // Function Call
                    //
                    case 4001:
                        message = "PRODUCT_NOT_SUPPORT";
                        break;
                    case 4002:
                        message = "HANDLE_ERROR";
                        break;
                    case 4003:
                        message = "SLOT_OUT_OF_RANGE";
                        break;
                    case 4004:
                        message = "CHANNEL_OUT_OF_RANGE";
                        break;
                    case 4005:
                        message = "COIL_TYPE_ERROR";
                        break;
                    case 4006:
                        message = "REGISTER_TYPE_ERROR";
                        break;
                    case 4007:
                        message = "FUNCTION_NOT_SUPPORT";
                        break;
                    case 4008:
                        message = "OUTPUT_VALUE_OUT_OF_RANGE";
                        break;
                    case 4009:
                        message = "INPUT_VALUE_OUT_OF_RANGE";
                        break;
                }

                // Codes not listed keep the message "MXIO_OK" inside the failure text.
                return String.Format("Function \"{0}\" execution Fail. Error Message : {1}\n",
                    NameOfFunctionThatFailed, message);
            }

            return message;
        }

        /// <summary>
        /// Gets the number of IO by calling the appropriate moxa function.
        /// </summary>
        /// <param name="NumberOfIOChannels">The number of IO channels.</param>
        /// <exception cref="System.Exception">Thrown if GetIOModes fails.</exception>
        private void GetNumberOfIO(byte NumberOfIOChannels)
        {
            uint[] value = new uint[1];
            int iReturn = MXIO_CS.E1K_DIO_GetIOModes(m_ConnectionHandle[0], 0, NumberOfIOChannels, value);
            if (iReturn != MXIO_CS.MXIO_OK)
            {
                // Called from Connect only: the connection it made is closed again.
                MXIO_CS.MXEIO_Disconnect(m_ConnectionHandle[0]);
                throw new Exception(MoxaIoLogic.CheckErr(iReturn, "GetIOModes"));
            }

            for (int i = 0; i < NumberOfIOChannels; i++)
            {
                // A clear bit in the mode mask is counted as an input and a set bit as an output.
                if ((value[0] & (1 << i)) == 0)
                {
                    NumberOfDigitalInputs += 1;
                }
                else
                {
                    NumberOfDigitalOutputs += 1;
                }
            }
        }
        #endregion
    }
}
