// Stand-in for HDF.PInvoke: the called H5F (file) functions (HDF5 1.10).
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    public sealed class H5F
    {
        [DllImport(NativeDependencies.Library, EntryPoint = "H5Fopen", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern long open(string filename, uint flags, long plist = H5P.DEFAULT);

        [DllImport(NativeDependencies.Library, EntryPoint = "H5Fclose", CallingConvention = CallingConvention.Cdecl)]
        public static extern int close(long file_id);
    }
}
