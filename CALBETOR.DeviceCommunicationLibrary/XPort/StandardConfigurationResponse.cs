/*
 * Configuration reply (code 249): a header with no reboot plus the 120-byte configuration block,
 * which StandardConfigurationCommand parses and serializes in full.
 */
using CALBETOR.UtilitiesLibrary.Extensions;
using CALBETOR.UtilitiesLibrary.IO;

namespace CALBETOR.DeviceCommunicationLibrary.XPort {
    public class StandardConfigurationResponse : StandardConfigurationCommand {
        public const byte CommandByte = 249;

        public StandardConfigurationResponse()
            : base() {
            RebootDevice = false;
            CommandCode = CommandByte;
            Length = CommandLength + StandardConfigurationStructSize;
        }
    }
}
