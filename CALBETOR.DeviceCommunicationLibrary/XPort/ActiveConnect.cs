/*
 * Modes for opening a connection; the trailing comments give each value's number, 0 to 5.
 */
namespace CALBETOR.DeviceCommunicationLibrary.XPort
{
    public enum ActiveConnect
    {
        None,                //0
        WithAnyCharacter,    //1
        WithActiveMdmCtrlIn, //2
        WithStartCharacter,  //3
        ManualConnection,    //4
        AutoConnect,		    //5
    }
}
