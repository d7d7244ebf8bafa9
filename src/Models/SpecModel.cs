/*
 * Describes one device setting, defaulting to 128-byte data blocks at 115200 baud; HandShake is
 * nullable so it can be left unset.
 */
namespace FirmwareUpgrade.Models
{
    public class SpecModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public byte Stx { get; set; } = 0x01;
        public int DataSize { get; set; } = 128;
        public int BaudRate { get; set; } = 115200;
        public string SaveFileName { get; set; }
        public int? HandShake { get; set; }
        public int ProtocolType { get; set; } = 0;

    }
}
