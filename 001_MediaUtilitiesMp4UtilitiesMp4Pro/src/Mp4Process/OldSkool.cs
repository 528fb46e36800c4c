/*
 * Reverses the order of the low four bytes and drops any higher ones, e.g. 0x11223344 becomes
 * 0x44332211.
 */
namespace MediaUtilities.Mp4Utilities.Mp4Process
{
    public static class OldSkool
    {
        /// <summary> 交换32位值的字节序(值放在ulong中) </summary>
        public static ulong swaplong(ulong value)
        {
            return (value & 0xFF) << 24 | (value & 0xFF00) << 8 | (value >> 8) & 0xFF00 | (value >> 24) & 0xFF;
        }
    }
}
