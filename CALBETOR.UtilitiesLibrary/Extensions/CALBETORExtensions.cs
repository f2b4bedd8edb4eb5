using System;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;

namespace CALBETOR.UtilitiesLibrary.Extensions
{
    public static class CALBETORExtensions
    {
        #region events

        /// <summary>
        /// Raises the event on the calling thread when it has handlers.
        /// </summary>
        public static void SafeInvoke<T>(this EventHandler<T> handler, object sender, T e)
        {
            if (handler != null)
                handler(sender, e);
        }

        /// <summary>
        /// Raises the event on the calling thread when it has handlers.
        /// </summary>
        public static void SafeInvoke(this EventHandler handler, object sender, EventArgs e)
        {
            if (handler != null)
                handler(sender, e);
        }

        /// <summary>
        /// Raises the event on the thread pool when it has handlers.
        /// </summary>
        public static void AsyncSafeInvoke<T>(this EventHandler<T> handler, object sender, T e)
        {
            if (handler != null)
                Task.Factory.StartNew(() => handler(sender, e));
        }

        #endregion

        #region packed structs

        /// <summary>
        /// Marshals a packed struct to its bytes.
        /// </summary>
        public static byte[] PackedStructToBytes<T>(this T packed) where T : struct
        {
            byte[] bytes = new byte[Marshal.SizeOf(typeof(T))];
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(packed, handle.AddrOfPinnedObject(), false);
            }
            finally
            {
                handle.Free();
            }
            return bytes;
        }

        /// <summary>
        /// Marshals bytes to a packed struct.
        /// </summary>
        public static T BytesToPackedStruct<T>(this byte[] bytes) where T : struct
        {
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }

        #endregion

        #region WPF collections

        /// <summary>
        /// Adds the item on the WPF application's dispatcher, the thread that owns the bound list.
        /// </summary>
        public static void WPFAdd<T>(this ObservableCollection<T> collection, T item)
        {
            Application.Current.Dispatcher.Invoke(new Action(() => collection.Add(item)));
        }

        /// <summary>
        /// Clears the list on the WPF application's dispatcher, the thread that owns the bound list.
        /// </summary>
        public static void WPFClear<T>(this ObservableCollection<T> collection)
        {
            Application.Current.Dispatcher.Invoke(new Action(() => collection.Clear()));
        }

        #endregion
    }
}
