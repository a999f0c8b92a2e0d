// Stand-in for HDF.PInvoke: the called H5S (dataspace) functions and H5S_ALL (0 in HDF5 1.10).
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    public sealed class H5S
    {
        public const long ALL = 0;

        [DllImport(NativeDependencies.Library, EntryPoint = "H5Sclose", CallingConvention = CallingConvention.Cdecl)]
        public static extern int close(long space_id);

        [DllImport(NativeDependencies.Library, EntryPoint = "H5Sget_simple_extent_npoints", CallingConvention = CallingConvention.Cdecl)]
        public static extern long get_simple_extent_npoints(long space_id);
    }
}
