/*
 * Connection states of a device; Adam6000 sets every one except Deleted.
 */
namespace CALBETOR.DeviceCommunicationLibrary
{
    public enum DeviceStatuses
    {
        CommunicationFailure,
        Disconnected,
        Connected,
        Deleted,
        NotSupported
    }
}
