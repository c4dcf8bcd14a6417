/*
 * Operating modes for a device, numbered explicitly from 0 to 4.
 */
namespace PritaLia.Model
{
    public enum DeviceMode
    {
        Working = 0,
        Sleep = 1,
        Configuration = 2,
        OTA = 3,
        Debugging = 4
    }


}
