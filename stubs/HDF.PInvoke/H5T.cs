// Stand-in for HDF.PInvoke: the called H5T (datatype) functions, enums and native type ids (HDF5 1.10).
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    public sealed class H5T
    {
        /// <summary>
        /// Only FLOAT and REFERENCE are named; H5Tget_class also returns HDF5's other classes,
        /// integers among them as 0, and these have no name here.
        /// </summary>
        public enum class_t
        {
            FLOAT = 1,
            REFERENCE = 7
        }

        /// <summary>
        /// Only ASCEND here; HDF5 also has DEFAULT and DESCEND.
        /// </summary>
        public enum direction_t
        {
            ASCEND = 1
        }

        public static long NATIVE_CHAR { get { return NativeDependencies.Global("H5T_NATIVE_SCHAR_g"); } }
        public static long NATIVE_INT8 { get { return NativeDependencies.Global("H5T_NATIVE_INT8_g"); } }
        public static long NATIVE_UINT8 { get { return NativeDependencies.Global("H5T_NATIVE_UINT8_g"); } }
        public static long NATIVE_INT16 { get { return NativeDependencies.Global("H5T_NATIVE_INT16_g"); } }
        public static long NATIVE_UINT16 { get { return NativeDependencies.Global("H5T_NATIVE_UINT16_g"); } }
        public static long NATIVE_INT32 { get { return NativeDependencies.Global("H5T_NATIVE_INT32_g"); } }
        public static long NATIVE_UINT32 { get { return NativeDependencies.Global("H5T_NATIVE_UINT32_g"); } }
        public static long NATIVE_INT64 { get { return NativeDependencies.Global("H5T_NATIVE_INT64_g"); } }
        public static long NATIVE_UINT64 { get { return NativeDependencies.Global("H5T_NATIVE_UINT64_g"); } }
        public static long NATIVE_FLOAT { get { return NativeDependencies.Global("H5T_NATIVE_FLOAT_g"); } }
        public static long NATIVE_DOUBLE { get { return NativeDependencies.Global("H5T_NATIVE_DOUBLE_g"); } }

        [DllImport(NativeDependencies.Library, EntryPoint = "H5Tclose", CallingConvention = CallingConvention.Cdecl)]
        public static extern int close(long type_id);

        [DllImport(NativeDependencies.Library, EntryPoint = "H5Tequal", CallingConvention = CallingConvention.Cdecl)]
        public static extern int equal(long type1_id, long type2_id);

        [DllImport(NativeDependencies.Library, EntryPoint = "H5Tget_class", CallingConvention = CallingConvention.Cdecl)]
        public static extern class_t get_class(long type_id);

        [DllImport(NativeDependencies.Library, EntryPoint = "H5Tget_native_type", CallingConvention = CallingConvention.Cdecl)]
        public static extern long get_native_type(long type_id, direction_t direction);
    }
}
