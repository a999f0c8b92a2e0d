namespace ALDAVEL.LIVE_Data
{
    /// <summary>
    /// Common base of the CAN interface wrappers; it adds no members.
    /// </summary>
    public class CANInterface
    {
    }
}
