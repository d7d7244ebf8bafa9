// Stand-in for the radio's bootloader on the far end of a serial line; the device itself is not
// rebuilt. It answers the plain link ("1111": YMODEM receive, "4444": start the new firmware) and
// the command protocol of H1/NR40, and writes what it receives into its output folder.
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;

namespace RadioStandIn;

public class Radio : IDisposable
{
    private const byte SOH = 0x01, STX = 0x02, EOT = 0x04, ACK = 0x06, NAK = 0x15;
    private static readonly byte[] CommandStart = { 0x02, (byte)'#', 0xEB, 0xF0 };
    private static readonly byte[] Ack = { 0x02, (byte)'A', (byte)'C', (byte)'K', 0x03 };
    private static readonly byte[] RadioType = { 0x02, (byte)'#', 0xEB, 0xF0, (byte)'V', (byte)'0', (byte)'1', (byte)'0', (byte)'0', 0xFF, 0xFF, 0xFF, 0xFF, 0x0D };

    private readonly SerialPort port;
    private readonly string outputFolder;
    private readonly byte startByte;
    private byte[] image = Array.Empty<byte>();

    /// <summary>Where the stand-in says what it did; the console unless a caller sets it.</summary>
    public Action<string> Print { get; set; } = Console.WriteLine;

    public Radio(string portPath, string outputFolder, byte startByte = (byte)'C')
    {
        port = new SerialPort(portPath, 115200) { ReadTimeout = 1000 };
        this.outputFolder = outputFolder;
        this.startByte = startByte;
        port.Open();
    }

    /// <summary>Serves the link until the port is closed (Dispose).</summary>
    public void Run()
    {
        var text = "";
        try
        {
            while (port.IsOpen)
            {
                try
                {
                    var b = ReadByteOrNone();
                    if (b == CommandStart[0])
                        Command(ReadCommandName(hasStart: false));
                    else if (b >= 0)
                        text = (text + (char)b)[Math.Max(0, text.Length - 3)..];
                    if (text == "1111")
                        Receive();
                    else if (text == "4444")
                        Print("new firmware starts");
                }
                catch (Exception e) when (port.IsOpen && e is TimeoutException or InvalidDataException)
                {
                    Print("aborted: " + e.Message);
                }

                if (text is "1111" or "4444")
                    text = "";
            }
        }
        catch (Exception) when (!port.IsOpen)
        {
            // Dispose closed the port.
        }
    }

    private void Command(string name)
    {
        switch (name)
        {
            case "REWRITE":
                Write(Ack);
                break;
            case "P":
                Write(RadioType);
                break;
            case "ERASE":
                image = Array.Empty<byte>();
                Write(Ack.Concat("EraseOK"u8.ToArray()).ToArray());
                ReceiveDataBlocks();
                break;
            case "EY":
                Write(ACK);
                break;
            case "FLASH":
                Write(ACK, 0x00);
                File.WriteAllBytes(Path.Combine(outputFolder, "flash.dpl"), image);
                Print($"flashed {image.Length} bytes");
                break;
        }
    }

    /// <summary>Blocks of Addr and DataLenght (4 bytes each, little-endian) and Data, until the next command.</summary>
    private void ReceiveDataBlocks()
    {
        while (true)
        {
            var head = ReadExactly(4);
            if (head.SequenceEqual(CommandStart))
            {
                Command(ReadCommandName(hasStart: true));
                return;
            }

            var addr = BitConverter.ToInt32(head);
            var data = ReadExactly(BitConverter.ToInt32(ReadExactly(4)));
            if (image.Length < addr + data.Length)
                Array.Resize(ref image, addr + data.Length);
            data.CopyTo(image, addr);
            Write(ACK);
        }
    }

    /// <summary>Reads a command up to its closing 0x0D; the 0x02 is read already, and the rest of the start too when hasStart.</summary>
    private string ReadCommandName(bool hasStart)
    {
        if (!hasStart && !ReadExactly(3).SequenceEqual(CommandStart[1..]))
            throw new InvalidDataException("not a command");
        var name = new StringBuilder();
        for (int b; (b = ReadExactly(1)[0]) != 0x0D;)
            name.Append((char)b);
        return name.ToString();
    }

    /// <summary>YMODEM receive of one file, CRC-16, blocks of 128 (SOH) or 1024 (STX) bytes.</summary>
    private void Receive()
    {
        Print("upgrade requested");
        string name = null;
        var size = 0;
        var file = new MemoryStream();
        var expected = 0;
        var eotSeen = false;
        var silentSeconds = 0;
        Write(startByte);
        while (true)
        {
            var b = ReadByteOrNone();
            if (b < 0)
            {
                if (++silentSeconds > 10)
                    throw new TimeoutException("sender silent");
                if (name == null || eotSeen)
                    Write(startByte);
                continue;
            }

            silentSeconds = 0;
            if (b == EOT)
            {
                // NAK the first EOT, ACK the second and ask for the closing empty block 0.
                Write(eotSeen ? new[] { ACK, startByte } : new[] { NAK });
                if (eotSeen)
                    expected = 0;
                eotSeen = true;
                continue;
            }

            if (b != SOH && b != STX)
                continue;
            var block = ReadExactly((b == SOH ? 128 : 1024) + 4);
            var data = block[2..^2];
            if (block[0] != (byte)expected || block[1] != (byte)~block[0] || Crc(data) != (block[^2] << 8 | block[^1]))
            {
                Write(NAK);
                continue;
            }

            Write(ACK);
            expected++;
            if (eotSeen)
                break;
            if (name == null)
            {
                var fields = Encoding.ASCII.GetString(data).Split('\0');
                name = fields[0];
                size = int.Parse(fields[1].Split(' ')[0]);
                Write(startByte);
            }
            else
                file.Write(data);
        }

        File.WriteAllBytes(Path.Combine(outputFolder, Path.GetFileName(name)), file.ToArray()[..size]);
        Print($"received {name} {size} bytes");
    }

    private static int Crc(byte[] data)
    {
        var crc = 0;
        foreach (var b in data)
        {
            crc ^= b << 8;
            for (var i = 0; i < 8; i++)
                crc = (crc & 0x8000) != 0 ? (crc << 1 ^ 0x1021) & 0xFFFF : crc << 1 & 0xFFFF;
        }

        return crc;
    }

    private int ReadByteOrNone()
    {
        try
        {
            return port.ReadByte();
        }
        catch (TimeoutException)
        {
            return -1;
        }
    }

    private byte[] ReadExactly(int count)
    {
        var bytes = new byte[count];
        for (var read = 0; read < count;)
            read += port.Read(bytes, read, count - read);
        return bytes;
    }

    private void Write(params byte[] bytes) => port.Write(bytes, 0, bytes.Length);

    public void Dispose() => port.Close();
}
