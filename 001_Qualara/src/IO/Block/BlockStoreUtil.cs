/*
 * Returns the bytes of an array from an offset onward, capped at count when count is positive, or
 * null for a null array or an out-of-range offset.
 */
using System;

namespace Qualara.IO.Block {
    public static class BlockStoreUtil {

        public static byte[] ReadFromBuffer(byte[] src, int offset, int count) {
            if (src == null || offset < 0 || src.Length <= offset) {
                return null;
            }
            // At offset 0, a count that is zero or less or equals the length returns the source
            // array itself, not a copy, so writes to the result also change the source.
            if (offset == 0) {
                if (count <= 0 || count == src.Length) {
                    return src;
                }
            }
            var n = src.Length - offset;
            // Example: for a 10-byte source at offset 3, n starts at 7; a count of 4 cuts it to 4,
            // while a count of 9 leaves it at 7.
            if (count > 0 && count < n) {
                n = count;
            }
            var dest = new byte[n];
            Buffer.BlockCopy(src,offset,dest,0,n);
            return dest;
        }
    }
}
