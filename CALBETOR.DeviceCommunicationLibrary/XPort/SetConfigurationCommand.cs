/*
 * Turns a received configuration response into a write: its settings are copied, the code becomes
 * 250 and the header's reboot byte is set.
 */
namespace CALBETOR.DeviceCommunicationLibrary.XPort {
    public class SetConfigurationCommand : StandardConfigurationCommand {
        public const byte CommandByte = 250;

        public SetConfigurationCommand(StandardConfigurationResponse response)
            : base(response) {
            RebootDevice = true;
            CommandCode = CommandByte;
            Length = CommandLength + StandardConfigurationStructSize;
        }
    }
}
