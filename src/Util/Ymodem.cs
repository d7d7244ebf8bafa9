using System;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading.Tasks;
using Avalonia.Threading;
using FirmwareUpgrade.Models;

namespace FirmwareUpgrade.Util
{
    /// <summary>
    /// Sends one file by YMODEM (CRC-16) over a serial port: block 0 with the name and size, the
    /// data blocks, EOT, then an empty block 0.
    /// </summary>
    public class Ymodem
    {
        private const byte EOT = 0x04, ACK = 0x06, NAK = 0x15, CAN = 0x18;
        private const int MaxRetries = 10;
        private readonly byte stx;
        private readonly int dataSize;
        private readonly byte startByte;
        private readonly Crc16Ccitt crc = new Crc16Ccitt(InitialCrcValue.Zeros);
        private SerialPort port;

        public string Path { get; set; }
        public string PortName { get; set; }
        public int BaudRate { get; set; } = 115200;
        public Func<int, Task> DownloadProgress { get; set; }
        public Func<ReturnResult, Task> DownloadResult { get; set; }

        /// <summary>
        /// stx is the block header byte (0x01: 128 bytes, 0x02: 1024); handShake replaces 'C' as the
        /// byte with which the radio asks for a block 0.
        /// </summary>
        public Ymodem(byte stx, int dataSize, int? handShake)
        {
            this.stx = stx;
            this.dataSize = dataSize;
            startByte = (byte)(handShake ?? 'C');
        }

        public void YmodemUploadFile()
        {
            var result = ReturnResult.FailedReturn;
            try
            {
                using (port = new SerialPort(PortName, BaudRate) { ReadTimeout = 5000, WriteTimeout = 5000 })
                {
                    port.Open();
                    if (Transfer())
                        result = ReturnResult.SuccessReturn;
                }
            }
            catch (Exception e)
            {
                LogsUtil.Error("YMODEM: " + e.Message);
            }

            Dispatcher.UIThread.Post(() => DownloadResult?.Invoke(result));
        }

        private bool Transfer()
        {
            var data = File.ReadAllBytes(Path);
            WaitFor(startByte);
            var header = Encoding.ASCII.GetBytes(System.IO.Path.GetFileName(Path) + "\0" + data.Length + "\0");
            if (!SendBlock(0, header))
                return false;
            WaitFor(startByte);
            for (int offset = 0, number = 1; offset < data.Length; offset += dataSize, number++)
            {
                if (!SendBlock((byte)number, data.AsSpan(offset, Math.Min(dataSize, data.Length - offset))))
                    return false;
                var percent = (int)(100L * Math.Min(offset + dataSize, data.Length) / data.Length);
                Dispatcher.UIThread.Post(() => DownloadProgress?.Invoke(percent));
            }

            // The radio NAKs the first EOT; Send repeats it until the ACK.
            if (!Send(new[] { EOT }))
                return false;
            WaitFor(startByte);
            return SendBlock(0, ReadOnlySpan<byte>.Empty);
        }

        /// <summary>
        /// Block 0 is zero-filled, the last data block filled up with 0x1A; the CRC goes high byte
        /// first.
        /// </summary>
        private bool SendBlock(byte number, ReadOnlySpan<byte> data)
        {
            var payload = new byte[dataSize];
            if (number != 0)
                Array.Fill(payload, (byte)0x1A);
            data.CopyTo(payload);
            var checksum = crc.ComputeChecksum(payload);
            var block = new byte[dataSize + 5];
            block[0] = stx;
            block[1] = number;
            block[2] = (byte)~number;
            payload.CopyTo(block, 3);
            block[dataSize + 3] = (byte)(checksum >> 8);
            block[dataSize + 4] = (byte)checksum;
            return Send(block);
        }

        /// <summary>
        /// Sends until the radio ACKs; NAK sends again, CAN or too many NAKs fail. Other bytes, such
        /// as start bytes sent before the radio saw the block, are skipped.
        /// </summary>
        private bool Send(byte[] bytes)
        {
            for (var tries = 0; tries < MaxRetries; tries++)
            {
                port.Write(bytes, 0, bytes.Length);
                int answer;
                while ((answer = port.ReadByte()) != ACK && answer != NAK && answer != CAN)
                {
                }

                if (answer != NAK)
                    return answer == ACK;
            }

            return false;
        }

        /// <summary>
        /// Throws TimeoutException when the radio stays silent past the read timeout.
        /// </summary>
        private void WaitFor(byte value)
        {
            while (port.ReadByte() != value)
            {
            }
        }
    }
}
