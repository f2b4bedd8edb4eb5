/*
 * Header-only request (code 248, four bytes, no reboot) that asks for the standard configuration
 * reply.
 */
namespace CALBETOR.DeviceCommunicationLibrary.XPort {
    public class QueryStandardConfigurationCommand : Command {
        public const byte CommandByte = 248;

        public QueryStandardConfigurationCommand()
            : base() {
            RebootDevice = false;
            CommandCode = CommandByte;
            Length = CommandLength;
        }
    }
}
