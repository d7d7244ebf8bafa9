using System.Text;

namespace FirmwareUpgrade.Util
{
    public static class DataConvertUtil
    {
        public static string BytesToStr(byte[] bytes, int index, int count) => Encoding.UTF8.GetString(bytes, index, count);
    }
}
