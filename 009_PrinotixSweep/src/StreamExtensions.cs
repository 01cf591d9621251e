/*
 * Searches a seekable stream, from its current position, for a byte sequence by sliding a fixed
 * window. PadLeftSequence decides how far to rewind so that overlapping partial matches are not
 * skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Prinotix.Sweep
{
    public static class StreamExtensions
    {
        public static long FindPosition(this Stream stream, byte[] byteSequence)
        {
            if (byteSequence.Length > stream.Length)
                return -1;

            byte[] buffer = new byte[byteSequence.Length];

            while (stream.Read(buffer, 0, byteSequence.Length) == byteSequence.Length)
            {
                // Returns the position after the match: "ABC" in "xxABC" gives 5, and the stream
                // is left there.
                if (byteSequence.SequenceEqual(buffer))
                    return stream.Position;
                stream.Position -= byteSequence.Length - PadLeftSequence(buffer, byteSequence);
            }
            return -1;
        }

        /// <summary>
        /// Finds the smallest shift at which the window's tail equals the sequence's head. For
        /// "ABA" and window "xAB" it is 1, so the next read starts at that A. With no overlap it is
        /// the full length.
        /// </summary>
        private static int PadLeftSequence(byte[] bytes, byte[] seqBytes)
        {
            int i = 1;
            for (; i< bytes.Length; i ++)
            {
                int n = bytes.Length - i;
                byte[] tail = new byte[n];
                byte[] head = new byte[n];
                Array.Copy(bytes, i, tail, 0, n);
                Array.Copy(seqBytes, head, n);
                if (tail.SequenceEqual<byte>(head))
                    return i;
            }
            return i;
        }
    }
}
