/*
 * LoRaWAN regional frequency plans, with None as 0 and the regions numbered 1 to 3.
 */
namespace PritaLia.Model
{
    public enum LoRaWanType
    {
        None = 0,
        CN470,
        EU868,
        US915
    }
}
