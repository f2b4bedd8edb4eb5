/*
 * Whether a device property may be edited; the builder marks the P2P port ReadWrite.
 */
namespace CALBETOR.DeviceCommunicationLibrary
{
    public enum PropertyAccess
    {
        ReadOnly,
        ReadWrite
    }
}
