/*
 * Extension methods render bytes as lowercase hex with two digits per byte, so {0x0A, 0xFF} gives
 * "0aff".
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FileTools
{
    static class HexTools
    {
        static string ToLowerCaseHexString(this IEnumerable<byte> bytes) 
        {
            return bytes.ToArray().ToLowerCaseHexString();
        }
        public static string ToLowerCaseHexString(this byte[] bytes)
        {
            // Empty input gives an empty string.
            return string.Join(string.Empty, Array.ConvertAll(bytes, x => x.ToString("x2")));
        }
    }
}
