/*
 * Talks to one USB HID device through a shared static stream. Connect opens the first device with
 * vendor 0x1FC9 and product 0x22, and the other public methods write to that stream, so Connect
 * must have returned true first. Commands are 60-byte packets holding a type byte, a little-endian
 * length, an opcode, a flags byte and a count of 32-bit arguments. QueryRegister writes one
 * command and passes the 60-byte reply to ParseResponse, which only logs it. UploadFirmware
 * announces the padded image size, then streams 28-byte data packets without reading replies.
 */
using HidSharp;
using System;
using System.IO;
using System.Linq;

internal class HidBridge
{
    private enum CommandType
    {
        Read = 1,
        Write = 3,
        Request = 2,
        Ping = 4
    }

    private enum ResponseCode
    {
        Ack = 0xa1,
        Nack = 0xa4,
        Busy = 0xa6,
        Error = 0xa5
    }

    private enum Opcode
    {
        Info = 0x3,
        Status = 0x4,
        Reset = 0xb,
        Start = 0x1,
        Stop = 0x2,
        Data = 0x7,
        Firmware = 0x8
    }


    private static HidDevice device;
    private static DeviceStream stream;

    public static bool Connect()
    {
        device = DeviceList.Local.GetHidDevices(0x1FC9, 0x22).FirstOrDefault();
        if (device == null)
        {
            return false;
        }
        return device.TryOpen(out stream);
    }

    public static void QueryRegister(uint register, uint value, uint extra = 0u)
    {
        Log2.LogLine(string.Format("Set register {0} to 0x{1:x8}", register.ToString(), value));
        // register, value and extra go out as three arguments, so the count byte is always 3.
        byte[] command = BuildCommand(CommandType.Read, Opcode.Stop, 0, register, value, extra);
        stream.Write(command, 0, command.Length);
        byte[] response = new byte[60];
        stream.Read(response, 0, response.Length);
        ParseResponse(response);
    }

    public static void UploadFirmware(byte[] data, IProgress<string> progress)
    {
        // Zero-pads to whole 28-byte chunks: a 100-byte image becomes 4 chunks, 112 bytes, which
        // is the size the header announces.
        byte[] buffer = new byte[(int)Math.Ceiling(data.Length / 28.0) * 28];
        Array.Copy(data, buffer, data.Length);
        byte[] command = BuildCommand(CommandType.Read, Opcode.Firmware, 0, (uint)buffer.Length);
        stream.Write(command, 0, command.Length);
        DateTime now = DateTime.Now;
        progress.Report("Send buffer...");
        int offset = 0;
        while (offset < buffer.Length)
        {
            if (DateTime.Now.Subtract(now).TotalSeconds > 0.2)
            {
                progress.Report($"Bytes left {offset} / {buffer.Length}");
                now = DateTime.Now;
            }
            uint[] words = new uint[7];
            for (int i = 0; i < 7; i++)
            {
                // BitConverter reads in machine byte order and BuildDataPacket writes low byte
                // first, so on a little-endian host the bytes go out unchanged.
                words[i] = BitConverter.ToUInt32(buffer, offset + i * 4);
            }
            Log2.LogText("Sending 28 bytes");
            byte[] packet = BuildDataPacket(words);
            stream.Write(packet, 0, packet.Length);
            offset += 28;
        }
        progress.Report("Done.");
    }

    public static void UploadFile(string path, IProgress<string> progress)
    {
        Log2.LogLine("Updating firmware from " + path);
        UploadFirmware(File.ReadAllBytes(path), progress);
    }

    private static void ParseResponse(byte[] response)
    {
        // Byte 7 holds the count and values start at byte 8, as in the layout BuildCommand writes;
        // a count above 13 reads past the reply and throws.
        if (response[0] == 3 && response[4] == 160)
        {
            Log2.LogText("Registers: ");
            int count = response[7];
            for (int i = 0; i < count; i++)
            {
                int value = BitConverter.ToInt32(response, 8 + 4 * i);
                Log2.LogText("Register " + value.ToString() + " ");
            }
            Log2.LogLine("");
            return;
        }
        if (response[0] == 3 && response[4] == 163)
        {
            Log2.LogLine("Firmware info received");
            return;
        }
        if (response[0] == 4)
        {
            // Length sits little-endian in bytes 2 and 3 and the payload starts at byte 4, so a
            // length over 56 makes Array.Copy throw. Replies matching no branch are ignored.
            int length = (response[3] << 8) + response[2];
            byte[] payload = new byte[length];
            Array.Copy(response, 4, payload, 0, length);
            string text = BitConverter.ToString(payload);
            Log2.LogLine("Register received: " + text);
        }
    }

    private static byte[] BuildCommand(CommandType type, Opcode opcode, byte flags, params uint[] values)
    {
        byte[] packet = new byte[60];
        int index = 0;
        packet[index++] = (byte)type;
        packet[index++] = 0;
        // Counts 4 bytes per argument plus the 4 bytes from the opcode onward; 3 arguments give
        // 16. More than 13 arguments overrun the 60-byte packet.
        int length = values.Length * 4 + 4;
        packet[index++] = (byte)length;
        packet[index++] = (byte)(length >> 8);
        packet[index++] = (byte)opcode;
        packet[index++] = flags;
        packet[index++] = 0;
        packet[index++] = (byte)values.Length;
        for (int i = 0; i < values.Length; i++)
        {
            packet[index++] = (byte)values[i];
            packet[index++] = (byte)(values[i] >> 8);
            packet[index++] = (byte)(values[i] >> 16);
            packet[index++] = (byte)(values[i] >> 24);
        }
        return packet;
    }

    private static byte[] BuildDataPacket(params uint[] values)
    {
        byte[] packet = new byte[60];
        int index = 0;
        // Type 2 with only a 4-byte header and no opcode or count; 7 words give length 28, and the
        // rest of the 60 bytes stays zero.
        packet[index++] = 2;
        packet[index++] = 0;
        packet[index++] = (byte)(values.Length * 4);
        packet[index++] = (byte)(values.Length * 4 >> 8);
        for (int i = 0; i < values.Length; i++)
        {
            packet[index++] = (byte)values[i];
            packet[index++] = (byte)(values[i] >> 8);
            packet[index++] = (byte)(values[i] >> 16);
            packet[index++] = (byte)(values[i] >> 24);
        }
        return packet;
    }
}
