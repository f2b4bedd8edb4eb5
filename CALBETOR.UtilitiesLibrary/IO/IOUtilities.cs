using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace CALBETOR.UtilitiesLibrary.IO
{
    public static class IOUtilities
    {
        /// <summary>
        /// Creates a struct whose fixed size array fields (MarshalAs ByValArray) are allocated to
        /// their SizeConst, so that it can be filled and marshalled at once.
        /// </summary>
        public static T GetNewPackedStruct<T>() where T : struct
        {
            object packed = new T();
            foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                MarshalAsAttribute marshalAs = (MarshalAsAttribute)Attribute.GetCustomAttribute(field, typeof(MarshalAsAttribute));
                if (field.FieldType.IsArray && marshalAs != null && marshalAs.Value == UnmanagedType.ByValArray)
                    field.SetValue(packed, Array.CreateInstance(field.FieldType.GetElementType(), marshalAs.SizeConst));
            }
            return (T)packed;
        }
    }
}
