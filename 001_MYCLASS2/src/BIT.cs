/*
 * Turns a bit count into the bytes needed to hold it, rounding up so 9 bits give 2 and 0 bits give
 * 0, and checks a byte count against that.
 */
using System.Net.Sockets;
using System.IO.Compression;
using System.Runtime.CompilerServices;
namespace MY_CLASS2
{
    public static class BIT
    {
        public static int BYTES_COUNT(int BITS_COUNT)
        {
            int byteCount = (BITS_COUNT + 7) / 8;
            return byteCount;
        }
        public static bool COUNT_IS_MATCH(int _BYTES_COUNT,int BITS_COUNT)
        {
            int But_Coumt= BYTES_COUNT(BITS_COUNT);
            if(_BYTES_COUNT == But_Coumt) { return true; }
            return false;
        }
    }
}
