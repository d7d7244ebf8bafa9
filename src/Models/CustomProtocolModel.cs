/*
 * Holds a fixed, ordered table of upgrade protocol steps, each pairing a step kind with the bytes
 * to send and the reply bytes expected back. The table is one static list shared by every caller,
 * built once when the class is first used.
 */
using System.Collections.Generic;

namespace FirmwareUpgrade.Models
{
    public class CustomProtocolModel
    {
        /// <summary>
        /// Entries are in protocol order; the WriteData entry sets no SendBytes, so that property
        /// stays null for it.
        /// </summary>
        public static List<CustomProtocolModel> CustomProtocolStep = new List<CustomProtocolModel> {
                new CustomProtocolModel{ CustomType= CustomType.StartLink, SendBytes=new byte[]{02,0x23,0xEB,0xF0,0x52,0x45,0x57,0x52,0x49,0x54,0x45,0x0D }, ReceiveBytes=new byte[]{02, 0x41,0x43,0x4B,0x03 } },
                new CustomProtocolModel{ CustomType= CustomType.FlashRadioType, SendBytes=new byte[]{02,0x23,0xEB,0xF0,0x50,0x0D }, ReceiveBytes=new byte[]{02,0x23,0xEB,0xF0,0x56,0x30,0x31,0x30,0x30,0xFF ,0xFF,0xFF ,0xFF,0x0D } },
                new CustomProtocolModel{ CustomType= CustomType.EarseCommand, SendBytes=new byte[]{02,0x23,0xEB,0xF0,0x45,0x52,0x41,0x53,0x45,0x0D }, ReceiveBytes=new byte[]{ 02,0x41,0x43,0x4B,0x03, 0x45,0x72,0x61,0x73,0x65,0x4F,0x4B } },
                new CustomProtocolModel{ CustomType= CustomType.WriteData, ReceiveBytes=new byte[]{ 06 } },
                new CustomProtocolModel{ CustomType= CustomType.ProgramEnd, SendBytes=new byte[]{02,0x23,0xEB,0xF0,0x45,0x59,0x0D}, ReceiveBytes=new byte[]{ 06 } },
                new CustomProtocolModel{ CustomType= CustomType.StartFlashToWork, SendBytes=new byte[]{02,0x23,0xEB,0xF0,0x46,0x4C,0x41,0x53,0x48,0x0D }, ReceiveBytes=new byte[]{ 06 ,00} },
            };
        public CustomType CustomType { get; set; }
        public byte[] SendBytes { get; set; }
        /// <summary>
        /// Expected reply lengths differ per step, from one byte to fourteen.
        /// </summary>
        public byte[] ReceiveBytes { get; set; }

    }
}
