/*
 * Turns received bytes into the matching Command object: the code in byte 3 picks the type, and
 * that object then parses and validates the rest of the bytes itself.
 */
using System;

namespace CALBETOR.DeviceCommunicationLibrary.XPort {
    public class CommandProcessor {
        public static Command BuildCommandFromBytes(byte[] data, int offset = 0) {
            Command cmd = null;
            if (data == null) {
                throw new ArgumentNullException("data", "Data cannot be null.");
            }

            if (data.Length < offset + 4) {
                throw new XPortException("XPort commands must have at least 4 bytes.");
            }

            // Only codes 246 through 249 are recognized, so a SetConfigurationCommand (250) is
            // rejected here like any unknown code.
            switch (data[offset + 3]) {
                case QueryFirmwareVersionCommand.CommandByte:
                    cmd = new QueryFirmwareVersionCommand();
                    break;
                case FirmwareVersionResponse.CommandByte:
                    cmd = new FirmwareVersionResponse();
                    break;
                case QueryStandardConfigurationCommand.CommandByte:
                    cmd = new QueryStandardConfigurationCommand();
                    break;
                case StandardConfigurationResponse.CommandByte:
                    cmd = new StandardConfigurationResponse();
                    break;
                default:
                    throw new XPortException("Invalid or unrecognized XPort command.");
            }

            if (cmd != null) {
                // Payload length is checked inside the subclass, so a known code with too few
                // bytes raises ArgumentException there rather than XPortException.
                cmd.BuildFromBytes(data, offset);
            }

            return cmd;
        }
    }
}
