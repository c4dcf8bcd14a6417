/*
 * Computes the 16-bit CRC that AppServer puts after each YMODEM block. The constructor precomputes
 * the remainder of every byte value placed in the high byte, and ComputeChecksum then folds in the
 * input one byte per table lookup, starting from the chosen initial value.
 */
namespace PritaLia.Engine
{
    /// <summary>
    /// Table-driven CRC-16/CCITT with the polynomial 0x1021, as the firmware transfer uses it.
    /// </summary>
    public class Crc16Ccitt
    {
        const ushort poly = 0x1021;
        ushort[] table = new ushort[256];
        ushort initialValue = 0;

        public Crc16Ccitt(InitialCrcValue initialValue)
        {
            this.initialValue = (ushort)initialValue;
            for (int i = 0; i < table.Length; i++)
            {
                ushort temp = 0;
                // Example: i = 1 gives a = 0x0100. Its set bit reaches 0x8000 only on the eighth
                // pass, so table[1] = 0x1021.
                ushort a = (ushort)(i << 8);
                for (int j = 0; j < 8; j++)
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
            for (int i = 0; i < bytes.Length; i++)
            {
                // The old high byte XORed with the input byte picks the entry, and the low byte
                // moves up. From a start of 0, the single byte 0x01 gives table[1], which is
                // 0x1021.
                crc = (ushort)((crc << 8) ^ table[((crc >> 8) ^ (0xff & bytes[i]))]);
            }
            return crc;
        }
    }
}
