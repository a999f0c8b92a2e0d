namespace ALDAVEL.LIVE_Data
{
    /// <summary>
    /// The CAN interface library in use. The values match the entries of CAN_Manager.VendorAPIList,
    /// so a combo box index is cast straight to it.
    /// </summary>
    public enum VendorAPI
    {
        NONE = 0,
        PEAK = 1,
        KVASER = 2
    }
}
