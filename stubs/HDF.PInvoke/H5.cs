// Stand-in for HDF.PInvoke: the called H5 library functions and enums (HDF5 1.10).
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    public sealed class H5
    {
        /// <summary>
        /// Only NAME here; HDF5 also has CRT_ORDER, and its iteration order also has DEC and
        /// NATIVE.
        /// </summary>
        public enum index_t
        {
            NAME = 0
        }

        public enum iter_order_t
        {
            INC = 0
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct ih_info_t
        {
            public ulong index_size;
            public ulong heap_size;
        }

        [DllImport(NativeDependencies.Library, EntryPoint = "H5open", CallingConvention = CallingConvention.Cdecl)]
        public static extern int open();

        [DllImport(NativeDependencies.Library, EntryPoint = "H5close", CallingConvention = CallingConvention.Cdecl)]
        public static extern int close();
    }
}
