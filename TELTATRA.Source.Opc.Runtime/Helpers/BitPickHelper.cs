using System;
using System.Collections;
using System.Linq;
using System.Text;
using TELTATRA.Source.Opc.Business.Enumerations;
using TELTATRA.Source.Opc.Business.Resources;

namespace TELTATRA.Source.Opc.Runtime.Helpers
{
    public static class BitPickHelper
    {
        /// <summary>
        /// Gets the specified bit index from within an item value
        /// </summary>
        /// <param name="itemValue"></param>
        /// <param name="bitPickOption"></param>
        /// <param name="bitIndex"></param>
        /// <returns></returns>
        public static bool GetBitPickValue(object itemValue, BitPickOption bitPickOption, int bitIndex)
        {
            // BitArray numbers bits from bit 0 of the first byte. BitConverter is little-endian on
            // Windows, so index 0 is the value's least significant bit.
            var bitArray = new BitArray(GetBytes(itemValue));
            // The length depends on the type, for example 8 bits for a byte and 32 for an int.
            // That changes where a reversed index lands.
            var index = GetBitPickIndex(bitPickOption, bitIndex, bitArray.Length);
            // An index outside 0 to length-1 throws ArgumentOutOfRangeException. No range check is
            // done first.
            return bitArray.Get(index);
        }

        /// <summary>
        /// Converts all types that can be used for a bit pick into a byte array
        /// </summary>
        /// <param name="itemValue"></param>
        /// <returns></returns>
        private static byte[] GetBytes(object itemValue)
        {
            switch (itemValue)
            {
                // Numeric strings are read as long, so they always give 64 bits. A string that
                // does not parse, and null, fall through to the exception.
                case string numString when !string.IsNullOrWhiteSpace(numString) && long.TryParse(numString, out var num):
                    return BitConverter.GetBytes(num);
                case bool b:
                    // A bool gives a single byte, so only indexes 0 to 7 are valid.
                    return BitConverter.GetBytes(b);
                case short s:
                    return BitConverter.GetBytes(s);
                case int i:
                    return BitConverter.GetBytes(i);
                case long l:
                    return BitConverter.GetBytes(l);
                case ushort us:
                    return BitConverter.GetBytes(us);
                case uint ui:
                    return BitConverter.GetBytes(ui);
                case ulong ul:
                    return BitConverter.GetBytes(ul);
                case byte by:
                    return new[] {by};
                case sbyte sb:
                    // The cast keeps the two's-complement bits, for example -1 becomes 0xFF.
                    return new[] {(byte)sb};
                default:
                    throw new ArgumentException(
                        $"{OpcStringResources.Error_UnsupportedItemValueTypeForBitPick}\n\nItem Value {itemValue}\n\nItem Type{itemValue?.GetType()}");
            }
        }

        /// <summary>
        /// Gets the correct bit index based on the bit options specified.
        /// </summary>
        /// <param name="bitPickOption"></param>
        /// <param name="bitIndex"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        private static int GetBitPickIndex(BitPickOption bitPickOption, int bitIndex, int length)
        {
            switch (bitPickOption)
            {
                case BitPickOption.BitPickWithFullBitIntepretation:
                    return bitIndex;
                case BitPickOption.BitPickWithReverseBitIntepretation:
                    // This counts from the top bit. For example, in a 32-bit int, index 0 maps to
                    // bit 31.
                    return length -1  - bitIndex;
                default:
                    throw new ArgumentException(OpcStringResources.Error_InvalidBitPickOption);
            }
        }
    }
}
