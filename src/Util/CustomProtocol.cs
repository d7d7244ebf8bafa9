using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Threading;
using FirmwareUpgrade.Models;

namespace FirmwareUpgrade.Util
{
    /// <summary>
    /// Sends a .dpl image by the command protocol of H1 and NR40: walks
    /// CustomProtocolModel.CustomProtocolStep, and at WriteData sends the file in DataStructure blocks.
    /// </summary>
    public class CustomProtocol
    {
        private const int BlockSize = 512;
        private readonly int baudRate;
        private readonly string path;
        private readonly string portName;

        public string SpecName { get; set; }
        public Func<int, Task> DownloadProgress { get; set; }
        public Func<ReturnResult, Task> DownloadResult { get; set; }

        public CustomProtocol(int baudRate, string path, string portName)
        {
            this.baudRate = baudRate;
            this.path = path;
            this.portName = portName;
        }

        public void CustomProtocolUploadFile()
        {
            var result = ReturnResult.FailedReturn;
            var step = "open port";
            try
            {
                using var port = new SerialPort(portName, baudRate) { ReadTimeout = 5000, WriteTimeout = 5000 };
                port.Open();
                var data = File.ReadAllBytes(path);
                foreach (var item in CustomProtocolModel.CustomProtocolStep)
                {
                    step = item.CustomType.ToString();
                    if (item.CustomType != CustomType.WriteData)
                    {
                        Exchange(port, item.SendBytes, item.ReceiveBytes);
                        continue;
                    }

                    for (var offset = 0; offset < data.Length; offset += BlockSize)
                    {
                        var block = new DataStructure { Addr = (uint)offset, Data = data.Skip(offset).Take(BlockSize).ToArray() };
                        block.DataLenght = (uint)block.Data.Length;
                        Exchange(port, ToBytes(block), item.ReceiveBytes);
                        var percent = (int)(100L * (offset + block.Data.Length) / data.Length);
                        Dispatcher.UIThread.Post(() => DownloadProgress?.Invoke(percent));
                    }
                }

                result = ReturnResult.SuccessReturn;
            }
            catch (Exception e)
            {
                LogsUtil.Error($"{SpecName} firmware download failed at {step}: {e.Message}");
            }

            Dispatcher.UIThread.Post(() => DownloadResult?.Invoke(result));
        }

        /// <summary>
        /// Addr and DataLenght as 4 bytes each, little-endian, then Data, as DataStructure lays them out.
        /// </summary>
        private static byte[] ToBytes(DataStructure block)
        {
            var bytes = new byte[8 + block.Data.Length];
            BinaryPrimitives.WriteUInt32LittleEndian(bytes, block.Addr);
            BinaryPrimitives.WriteUInt32LittleEndian(bytes.AsSpan(4), block.DataLenght);
            block.Data.CopyTo(bytes, 8);
            return bytes;
        }

        private static void Exchange(SerialPort port, byte[] send, byte[] expected)
        {
            port.Write(send, 0, send.Length);
            var answer = new byte[expected.Length];
            for (var read = 0; read < answer.Length;)
                read += port.Read(answer, read, answer.Length - read);
            if (!answer.SequenceEqual(expected))
                throw new InvalidDataException("unexpected answer " + Convert.ToHexString(answer));
        }
    }
}
