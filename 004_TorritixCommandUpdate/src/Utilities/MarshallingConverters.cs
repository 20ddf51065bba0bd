namespace Torritix.CommandUpdate.Utilities
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Copies data that native code returned into managed arrays.
    /// </summary>
    internal static class MarshallingConverters
    {
        public static byte[] IntPtrToByteArray(IntPtr pointer, int length)
        {
            byte[] result = new byte[length];
            if (length > 0)
            {
                Marshal.Copy(pointer, result, 0, length);
            }
            return result;
        }

        public static byte[] StructToByteArray<T>(T structure) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            byte[] result = new byte[size];
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(structure, buffer, false);
                Marshal.Copy(buffer, result, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            return result;
        }

        public static T[] IntPtrToStructArray<T>(IntPtr pointer, int count) where T : struct
        {
            T[] result = new T[count];
            int size = Marshal.SizeOf(typeof(T));
            for (int i = 0; i < count; i++)
            {
                result[i] = (T)Marshal.PtrToStructure(new IntPtr(pointer.ToInt64() + (long)i * size), typeof(T));
            }
            return result;
        }
    }
}
