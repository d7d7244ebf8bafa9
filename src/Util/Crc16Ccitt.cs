/*
 * Computes a 16-bit CRC using a 256-entry table that the constructor fills once, so
 * ComputeChecksum needs one table lookup per input byte. The starting value comes from
 * InitialCrcValue.
 */
using System;
using System.Text;

namespace FirmwareUpgrade.Util
{
    /// <summary>
    /// Reference to: https://en.wikipedia.org/wiki/Cyclic_redundancy_check#Computation
    /// </summary>
    public class Crc16Ccitt
    {
        /// <summary>
        /// Generator polynomial 0x1021 in decimal.
        /// </summary>
        const ushort poly = 4129;
        ushort initialValue = 0;
        ushort[] table = new ushort[256];
        public Crc16Ccitt(InitialCrcValue initialValue)
        {
            this.initialValue = (ushort)initialValue;
            ushort temp, a;
            for (int i = 0; i < table.Length; ++i)
            {
                temp = 0;
                a = (ushort)(i << 8);
                for (int j = 0; j < 8; ++j)
                {
                    if (((temp ^ a) & 0x8000) != 0)
                    {
                        temp = (ushort)((temp << 1) ^ poly);
                    }
                    else
                    {
                        temp <<= 1;
                    }
                    a <<= 1;
                }
                table[i] = temp;
            }
        }

        public ushort ComputeChecksum(byte[] bytes)
        {
            ushort crc = this.initialValue;
            for (int i = 0; i < bytes.Length; ++i)
            {
                // The top byte of crc XORed with the next input byte picks the table entry; an
                // empty array returns the initial value unchanged.
                crc = (ushort)((crc << 8) ^ table[((crc >> 8) ^ (0xff & bytes[i]))]);
            }
            return crc;
        }

        public byte[] ComputeChecksumBytes(byte[] bytes)
        {
            // BitConverter uses the machine's byte order, so on little-endian systems the low byte
            // comes first.
            return BitConverter.GetBytes(ComputeChecksum(bytes));
        }
    }
    public enum InitialCrcValue { Zeros, NonZero1 = 0xffff, NonZero2 = 0x1D0F }
}
