// Stand-in for MOXA's MXIO_CS wrapper around MXIO.dll: members that 006 calls only.
using System;

public static class MXIO_CS
{
    public const int MXIO_OK = 0;
    public static int MXEIO_Init() { throw new NotImplementedException(); }
    public static int MXEIO_E1K_Connect(byte[] ip, ushort port, uint timeout, int[] handle, byte[] password) { throw new NotImplementedException(); }
    public static int MXEIO_Disconnect(int handle) { throw new NotImplementedException(); }
    public static int MXIO_GetModuleType(int handle, byte slot, ushort[] type) { throw new NotImplementedException(); }
    public static int E1K_DI_Reads(int handle, byte start, byte count, uint[] values) { throw new NotImplementedException(); }
    public static int E1K_DO_Reads(int handle, byte start, byte count, uint[] values) { throw new NotImplementedException(); }
    public static int E1K_DO_Writes(int handle, byte start, byte count, uint values) { throw new NotImplementedException(); }
    public static int E1K_DIO_GetIOModes(int handle, byte start, byte count, uint[] modes) { throw new NotImplementedException(); }
}
