/*
 * Named 16-bit starting values that a CRC computation can begin from.
 */
namespace PritaLia.Engine
{
    public enum InitialCrcValue
    {
        Zeros = 0x0000,
        NonZero1 = 0xFFFF,
        NonZero2 = 0x1D0F,
    }
}
