// Stand-in for HDF.PInvoke: H5P_DEFAULT, which HDF5 1.10 defines as 0.
namespace HDF.PInvoke
{
    public sealed class H5P
    {
        public const long DEFAULT = 0;
    }
}
