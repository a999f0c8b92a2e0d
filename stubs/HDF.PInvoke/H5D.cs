// Stand-in for HDF.PInvoke: the called H5D (dataset) functions (HDF5 1.10).
using System;
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    public sealed class H5D
    {
        [DllImport(NativeDependencies.Library, EntryPoint = "H5Dopen2", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern long open(long file_id, string name, long dapl_id = H5P.DEFAULT);

        [DllImport(NativeDependencies.Library, EntryPoint = "H5Dclose", CallingConvention = CallingConvention.Cdecl)]
        public static extern int close(long dset_id);

        [DllImport(NativeDependencies.Library, EntryPoint = "H5Dget_space", CallingConvention = CallingConvention.Cdecl)]
        public static extern long get_space(long dset_id);

        [DllImport(NativeDependencies.Library, EntryPoint = "H5Dget_type", CallingConvention = CallingConvention.Cdecl)]
        public static extern long get_type(long dset_id);

        [DllImport(NativeDependencies.Library, EntryPoint = "H5Dget_storage_size", CallingConvention = CallingConvention.Cdecl)]
        public static extern ulong get_storage_size(long dset_id);

        [DllImport(NativeDependencies.Library, EntryPoint = "H5Dread", CallingConvention = CallingConvention.Cdecl)]
        public static extern int read(long dset_id, long mem_type_id, long mem_space_id, long file_space_id, long plist_id, IntPtr buf);
    }
}
