// Stand-in for HDF.PInvoke: the called H5O (object) functions and H5O_info_t in its HDF5 1.10 layout.
using System;
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    public sealed class H5O
    {
        // H5O_INFO_ALL: basic, time, num_attrs, hdr and meta_size fields.
        private const uint INFO_ALL = 0x1F;

        /// <summary>
        /// Only GROUP and DATASET are named; HDF5 also reports named datatypes (2), which reach
        /// callers here as an unnamed value.
        /// </summary>
        public enum type_t
        {
            GROUP = 0,
            DATASET = 1
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct space_t
        {
            public ulong total;
            public ulong meta;
            public ulong mesg;
            public ulong free;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct mesg_t
        {
            public ulong present;
            public ulong shared;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct hdr_info_t
        {
            public uint version;
            public uint nmesgs;
            public uint nchunks;
            public uint flags;
            public space_t space;
            public mesg_t mesg;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct meta_size_t
        {
            public H5.ih_info_t obj;
            public H5.ih_info_t attr;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct info_t
        {
            public ulong fileno;
            public ulong addr;
            public type_t type;
            public uint rc;
            public long atime;
            public long mtime;
            public long ctime;
            public long btime;
            public ulong num_attrs;
            public hdr_info_t hdr;
            public meta_size_t meta_size;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int iterate_t(long obj, IntPtr name, ref info_t info, IntPtr op_data);

        [DllImport(NativeDependencies.Library, EntryPoint = "H5Oopen", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern long open(long loc_id, string name, long lapl_id = H5P.DEFAULT);

        [DllImport(NativeDependencies.Library, EntryPoint = "H5Oopen_by_addr", CallingConvention = CallingConvention.Cdecl)]
        public static extern long open_by_addr(long loc_id, ulong addr);

        [DllImport(NativeDependencies.Library, EntryPoint = "H5Oclose", CallingConvention = CallingConvention.Cdecl)]
        public static extern int close(long object_id);

        [DllImport(NativeDependencies.Library, EntryPoint = "H5Oget_info_by_name2", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern int get_info_by_name2(long loc_id, string name, ref info_t oinfo, uint fields, long lapl_id);

        [DllImport(NativeDependencies.Library, EntryPoint = "H5Ovisit2", CallingConvention = CallingConvention.Cdecl)]
        private static extern int visit2(long obj_id, H5.index_t idx_type, H5.iter_order_t order, iterate_t op, IntPtr op_data, uint fields);

        public static int get_info_by_name(long loc_id, string name, ref info_t oinfo, long lapl_id = H5P.DEFAULT)
        {
            return get_info_by_name2(loc_id, name, ref oinfo, INFO_ALL, lapl_id);
        }

        public static int visit(long obj_id, H5.index_t idx_type, H5.iter_order_t order, iterate_t op, IntPtr op_data)
        {
            return visit2(obj_id, idx_type, order, op, op_data, INFO_ALL);
        }
    }
}
