/*
 * Device models, with Unknown as 0 and the rest numbered upward from 1.
 */
namespace PritaLia.Model
{
    public enum DeviceType
    {
        Unknown = 0,//未知

        TAG07,//潮汐标签
        TAG07B, //潮汐标签单独商品。7B
        TAG08,
        TAG08B,
        TAG08L,

        TAG09,
        TAG11
    }

}
