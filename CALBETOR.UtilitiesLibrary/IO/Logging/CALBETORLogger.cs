/*
 * Writes debug trace messages through System.Diagnostics.Debug to its attached listeners.
 */
using System.Diagnostics;

namespace CALBETOR.UtilitiesLibrary.IO.Logging
{
    /// <summary>
    /// Debug trace output.
    /// </summary>
    public static class CALBETORLogger
    {
        public static void WriteDebugLine(string message)
        {
            // Calls exist only where DEBUG is defined.
            Debug.WriteLine(message);
        }
    }
}
