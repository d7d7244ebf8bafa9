using System;
using System.IO.Ports;
using System.Threading.Tasks;

namespace FirmwareUpgrade.Util
{
    /// <summary>
    /// The plain serial link to the radio. Bytes that arrive go to ConnectFunc until a handler sets
    /// serialFeedbackStatus to Normal, then to ReciverFeedbackFunc.
    /// </summary>
    public class SerialPortUtil
    {
        public enum SerialFeedbackStatus { Connect, Normal }

        public SerialFeedbackStatus serialFeedbackStatus;
        public int BaudRate { get; set; } = 115200;
        public Func<byte[], Task> ConnectFunc { get; set; }
        public Func<byte[], Task> ReciverFeedbackFunc { get; set; }
        public Action<string> DeviceFeedback { get; set; }

        private SerialPort port;

        public string[] SerialCheck() => SerialPort.GetPortNames();

        public bool SerialOpen(string portName)
        {
            try
            {
                port = new SerialPort(portName, BaudRate);
                port.DataReceived += OnDataReceived;
                port.Open();
                serialFeedbackStatus = SerialFeedbackStatus.Connect;
                return true;
            }
            catch (Exception e)
            {
                LogsUtil.Error($"Cannot open serial port {portName}: {e.Message}");
                return false;
            }
        }

        public void SendText(string text) => port.Write(text);

        public void SerialClose() => port?.Close();

        private void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                var serialPort = (SerialPort)sender;
                var buffer = new byte[serialPort.BytesToRead];
                var count = serialPort.Read(buffer, 0, buffer.Length);
                var handler = serialFeedbackStatus == SerialFeedbackStatus.Normal ? ReciverFeedbackFunc : ConnectFunc;
                handler?.Invoke(buffer[..count]);
            }
            catch (Exception ex)
            {
                // The port may close while a read is under way.
                LogsUtil.Error(ex.Message);
            }
        }
    }
}
