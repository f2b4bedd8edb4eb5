/*
 * Header-only request (code 246, four bytes, no reboot) that asks an XPort for its
 * firmware-version reply.
 */
namespace CALBETOR.DeviceCommunicationLibrary.XPort {
    public class QueryFirmwareVersionCommand : Command {
        public const byte CommandByte = 246;

        public QueryFirmwareVersionCommand()
            : base() {
            RebootDevice = false;
            CommandCode = CommandByte;
            Length = CommandLength;
        }
    }
}
