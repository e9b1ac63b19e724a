/*
 * Finds where a byte sequence first occurs within a window of a byte array and returns that index,
 * or -1 if it does not occur.
 */
namespace ByteSearch
{
    #region Using Directives

    using System;

    #endregion Using Directives

    internal static class ByteSequenceSearch
    {
        public static int IndexOfSequence(byte[] haystack, byte[] needle, int startIndex, int length)
        {
            int needleLength = needle.Length;
            while (length >= needleLength)
            {
                // Only positions where the whole needle still fits in the window are scanned for
                // its first byte. With a length of 4 and a 2-byte needle, 3 positions are checked.
                int matchIndex = Array.IndexOf(haystack, needle[0], startIndex, length - needleLength + 1);
                if (matchIndex == -1)
                {
                    return -1;
                }
                int i = 0;
                int j = matchIndex;
                while (i < needleLength)
                {
                    if (haystack[j] != needle[i])
                    {
                        break;
                    }
                    i++;
                    j++;
                }
                if (i == needleLength)
                {
                    return matchIndex;
                }
                // Moves past the failed candidate and shrinks the window by the bytes passed. For
                // example, start 0 and length 4 with a failed candidate at 0 become start 1 and
                // length 3.
                length -= matchIndex - startIndex + 1;
                startIndex = matchIndex + 1;
            }
            return -1;
        }
    }
}
