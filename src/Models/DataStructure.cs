using System;
using System.Runtime.InteropServices;

namespace FirmwareUpgrade.Models
{
    /// <summary>
    /// Addr and DataLenght take 4 bytes each. Pack = 1 stops padding from being added between
    /// fields.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class DataStructure
    {
        /// <summary>
        /// 4 bytes
        /// </summary>
        public uint Addr { get; set; }

        /// <summary>
        /// 4 bytes
        /// </summary>
        public uint DataLenght { get; set; }

        /// <summary>
        /// Data buffer,variable length,128,256,512
        /// </summary>
        public byte[] Data { get; set; }
    }
}
