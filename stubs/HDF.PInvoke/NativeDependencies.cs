// Stand-in for HDF.PInvoke: makes the native HDF5 1.10 library findable (Debian's libhdf5_serial.so.103,
// hdf5.dll on Windows) and reads its exported global ids.
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    public static class NativeDependencies
    {
        internal const string Library = "hdf5";

        private static readonly string[] LinuxNames = { "libhdf5_serial.so.103", "libhdf5.so.103", "libhdf5_serial.so", "libhdf5.so" };
        private static readonly object Sync = new object();
        private static bool resolverSet;
        private static IntPtr handle;

#pragma warning disable CA2255
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Initialize()
        {
            ResolvePathToExternalDependencies();
        }

        public static void ResolvePathToExternalDependencies()
        {
            lock (Sync)
            {
                if (resolverSet)
                    return;
                NativeLibrary.SetDllImportResolver(typeof(NativeDependencies).Assembly, Resolve);
                resolverSet = true;
            }
        }

        private static IntPtr Resolve(string libraryName, Assembly assembly, DllImportSearchPath? searchPath)
        {
            return libraryName == Library ? Handle : IntPtr.Zero;
        }

        internal static IntPtr Handle
        {
            get
            {
                lock (Sync)
                {
                    if (handle != IntPtr.Zero)
                        return handle;
                    Assembly assembly = typeof(NativeDependencies).Assembly;
                    if (!OperatingSystem.IsLinux() || !TryLoad(assembly))
                        handle = NativeLibrary.Load(Library, assembly, null);
                    return handle;
                }
            }
        }

        private static bool TryLoad(Assembly assembly)
        {
            foreach (string name in LinuxNames)
            {
                if (NativeLibrary.TryLoad(name, assembly, null, out handle))
                    return true;
            }
            return false;
        }

        // The H5T_NATIVE_* ids are global variables of the library, set by H5open.
        internal static long Global(string name)
        {
            H5.open();
            return Marshal.ReadInt64(NativeLibrary.GetExport(Handle, name));
        }
    }
}
