// Stand-in for MOXA's MXIO_CS wrapper around MXIO.dll: members that 006 calls only.
// The ioLogik E1K modules are simulated in memory (MXIO_CS.Module): a module added for an IP
// address answers MXEIO_E1K_Connect there, and the E1K calls read and write its channel masks.
// Channel values are bit masks: bit 0 is channel start, for count channels.
using System.Collections.Generic;
using System.Text;

public static class MXIO_CS
{
    public const int MXIO_OK = 0;
    private const int EIO_TIME_OUT = 2001;
    private const int HANDLE_ERROR = 4002;

    #region Simulated Modules

    /// <summary>
    /// A module simulated in memory in place of the hardware.
    /// </summary>
    public class Module
    {
        /// <summary>4625 = E1211 (16 DO), 4626 = E1212 (8 DI + 8 DIO).</summary>
        public ushort Type = 4626;
        /// <summary>Modes of the DIO channels: a set bit is an output.</summary>
        public uint IOModes;
        /// <summary>Input and output states, bit 0 = channel 0.</summary>
        public uint DI, DO;
    }

    private static readonly Dictionary<string, Module> m_Modules = new Dictionary<string, Module>();
    private static readonly Dictionary<int, Module> m_Connections = new Dictionary<int, Module>();
    private static int m_LastHandle;

    /// <summary>
    /// Adds a module answering at the given IP address.
    /// </summary>
    public static Module AddModule(string ip)
    {
        lock (m_Modules)
            return m_Modules[ip] = new Module();
    }

    /// <summary>
    /// Takes the module at the IP address off the network: it no longer answers.
    /// </summary>
    public static void RemoveModule(string ip)
    {
        lock (m_Modules)
            m_Modules.Remove(ip);
    }

    #endregion

    #region MXIO Calls

    public static int MXEIO_Init() { return MXIO_OK; }

    public static int MXEIO_E1K_Connect(byte[] ip, ushort port, uint timeout, int[] handle, byte[] password)
    {
        Module module;
        lock (m_Modules)
        {
            if (!m_Modules.TryGetValue(Encoding.ASCII.GetString(ip).TrimEnd('\0'), out module))
                return EIO_TIME_OUT;
            handle[0] = ++m_LastHandle;
            m_Connections[handle[0]] = module;
        }
        return MXIO_OK;
    }

    public static int MXEIO_Disconnect(int handle)
    {
        lock (m_Modules)
            return m_Connections.Remove(handle) ? MXIO_OK : HANDLE_ERROR;
    }

    public static int MXIO_GetModuleType(int handle, byte slot, ushort[] type)
    {
        Module module = Find(handle);
        if (module == null)
            return HANDLE_ERROR;
        type[0] = module.Type;
        return MXIO_OK;
    }

    public static int E1K_DI_Reads(int handle, byte start, byte count, uint[] values)
    {
        Module module = Find(handle);
        return module == null ? HANDLE_ERROR : Read(module.DI, start, count, values);
    }

    public static int E1K_DO_Reads(int handle, byte start, byte count, uint[] values)
    {
        Module module = Find(handle);
        return module == null ? HANDLE_ERROR : Read(module.DO, start, count, values);
    }

    public static int E1K_DO_Writes(int handle, byte start, byte count, uint values)
    {
        Module module = Find(handle);
        if (module == null)
            return HANDLE_ERROR;
        uint mask = Mask(count) << start;
        module.DO = (module.DO & ~mask) | ((values << start) & mask);
        return MXIO_OK;
    }

    public static int E1K_DIO_GetIOModes(int handle, byte start, byte count, uint[] modes)
    {
        Module module = Find(handle);
        return module == null ? HANDLE_ERROR : Read(module.IOModes, start, count, modes);
    }

    #endregion

    #region Helpers

    private static Module Find(int handle)
    {
        Module module;
        lock (m_Modules)
            m_Connections.TryGetValue(handle, out module);
        return module;
    }

    private static int Read(uint bits, byte start, byte count, uint[] values)
    {
        values[0] = (bits >> start) & Mask(count);
        return MXIO_OK;
    }

    private static uint Mask(byte count) { return count >= 32 ? uint.MaxValue : (1u << count) - 1; }

    #endregion
}
