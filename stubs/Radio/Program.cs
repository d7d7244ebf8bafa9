// Stand-in for the radio's bootloader (see Radio.cs).
// Usage: Radio <serial port path> <output folder> [--handshake N]
var handshake = args.Length > 3 && args[2] == "--handshake" ? byte.Parse(args[3]) : (byte)'C';
using var radio = new RadioStandIn.Radio(args[0], args[1], handshake);
radio.Run();
