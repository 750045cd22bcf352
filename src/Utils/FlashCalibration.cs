/*
 * Stores the four level-keyed calibration tables held on CalibrationRunner in page 0 of the device
 * flash through AppState.Engine, and reads them back. WriteCalibration packs the dictionaries into
 * the fixed-layout FlashDataVersion0 struct, marshals it to bytes, zero-pads it to 512 bytes and
 * puts a CRC-16 of the first 510 bytes in the last two. LoadCalibration reads the page, and
 * ParseFlashData unmarshals it, checks the CRC, the version and both Barker words, then rebuilds
 * the dictionaries. The struct layout, the constants written by BuildFlashData and the checks in
 * ParseFlashData must stay in step, or pages written earlier no longer parse.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal static class FlashCalibration
{
    /// <summary>
    /// On a failed check, ParseFlashData throws before assigning its out parameters, so the
    /// CalibrationRunner tables keep their previous contents.
    /// </summary>
    public static void LoadCalibration()
    {
        // Parse data
        ParseFlashData(AppState.Engine.ReadFlashPage(0u),
                            out CalibrationRunner.FirstPhaseXDeltas,
                            out CalibrationRunner.FirstPhaseYDeltas,
                            out CalibrationRunner.SecondPhaseXDeltas,
                            out CalibrationRunner.SecondPhaseYDeltas);
    }

    public static void WriteCalibration(UInt16 accessCode, UInt32 hardwareRevision, UInt32 buildGroup)
    {
        // Any access code other than 99 shows a message box and returns without building or
        // writing anything.
        if (accessCode != 99)
        {
            MessageBox.Show("Serial port is not open");
            return;
        }

        // FirstPhaseX/Y feed the left/right ADC points and SecondPhaseX/Y feed the left/right DAC
        // points. Each must hold every level BuildFlashData reads, or the indexer throws
        // KeyNotFoundException before the flash is touched.
        byte[] calData = BuildFlashData(
                                CalibrationRunner.FirstPhaseXDeltas,
                                CalibrationRunner.FirstPhaseYDeltas,
                                CalibrationRunner.SecondPhaseXDeltas,
                                CalibrationRunner.SecondPhaseYDeltas,
                                hardwareRevision,
                                buildGroup);
        
        // Pad buffer to 512 bytes
        if (calData.Length > 512)
            throw new CalibrationException("Flash data exceeds 512 bytes");
        // The struct marshals to 172 bytes (24 header bytes, 24 six-byte points, 4 trailing
        // bytes). The remaining bytes up to the CRC stay zero and are covered by it.
        byte[] paddedBuffer = new byte[512];
        Array.Copy(calData, paddedBuffer, calData.Length);

        // Update checksum
        UInt16 crc = ComputeCrc16(paddedBuffer, 0x200-2);
        // The CRC is stored high byte first at offsets 510 and 511, so 0x8005 is written as 0x80
        // then 0x05; ParseFlashData reads it back in the same order.
        paddedBuffer[0x1FE] = (byte)(crc >> 8);
        paddedBuffer[0x1FF] = (byte)(crc & 0xFF);

        // Program
        AppState.Engine.WriteFlashPage(0u, paddedBuffer);
    }

    /// <summary>
    /// Builds the flash data image. The caller adds padding and CRC
    /// </summary>
    private static byte[] BuildFlashData(
        Dictionary<Int32, Double> p_AdcLeft,
        Dictionary<Int32, Double> p_AdcRight,
        Dictionary<Int32, Double> p_DacLeft,
        Dictionary<Int32, Double> p_DacRight,
        UInt32 hardwareRevision,
        UInt32 buildGroup)
    {
        // Only save one version
        FlashDataVersion0 calib = new FlashDataVersion0();
        // Only BuildGroup, HardwareRevision and FlashDataVersion vary. The Barker words must equal
        // the values ParseFlashData compares against, and AdcRanges and DacRanges match the eight
        // ADC and four DAC levels filled below.
        calib.BuildGroup = buildGroup;
        calib.Barker1 = 0xDEAD0023;

        calib.AdcRanges = 8;
        calib.DacRanges = 4;

        // ADC keys run from 0 to 42 in steps of 6 for both channels; DAC keys are -12, -2, 8 and
        // 18.
        Int32 level = 0;
        // Each point stores its level narrowed to short and its value narrowed from double to
        // float, so precision beyond float is lost when the page is read back.
        calib.AdcLeftPointsRange0.Level = (short)level; calib.AdcLeftPointsRange0.Value = (float)p_AdcLeft[level];
        level = 6;
        calib.AdcLeftPointsRange6.Level = (short)level; calib.AdcLeftPointsRange6.Value = (float)p_AdcLeft[level];
        level = 12;
        calib.AdcLeftPointsRange12.Level = (short)level; calib.AdcLeftPointsRange12.Value = (float)p_AdcLeft[level];
        level = 18;
        calib.AdcLeftPointsRange18.Level = (short)level; calib.AdcLeftPointsRange18.Value = (float)p_AdcLeft[level];
        level = 24;
        calib.AdcLeftPointsRange24.Level = (short)level; calib.AdcLeftPointsRange24.Value = (float)p_AdcLeft[level];
        level = 30;
        calib.AdcLeftPointsRange30.Level = (short)level; calib.AdcLeftPointsRange30.Value = (float)p_AdcLeft[level];
        level = 36;
        calib.AdcLeftPointsRange36.Level = (short)level; calib.AdcLeftPointsRange36.Value = (float)p_AdcLeft[level];
        level = 42;
        calib.AdcLeftPointsRange42.Level = (short)level; calib.AdcLeftPointsRange42.Value = (float)p_AdcLeft[level];

        level = 0;
        calib.AdcRightPointsRange0.Level = (short)level; calib.AdcRightPointsRange0.Value = (float)p_AdcRight[level];
        level = 6;
        calib.AdcRightPointsRange6.Level = (short)level; calib.AdcRightPointsRange6.Value = (float)p_AdcRight[level];
        level = 12;
        calib.AdcRightPointsRange12.Level = (short)level; calib.AdcRightPointsRange12.Value = (float)p_AdcRight[level];
        level = 18;
        calib.AdcRightPointsRange18.Level = (short)level; calib.AdcRightPointsRange18.Value = (float)p_AdcRight[level];
        level = 24;
        calib.AdcRightPointsRange24.Level = (short)level; calib.AdcRightPointsRange24.Value = (float)p_AdcRight[level];
        level = 30;
        calib.AdcRightPointsRange30.Level = (short)level; calib.AdcRightPointsRange30.Value = (float)p_AdcRight[level];
        level = 36;
        calib.AdcRightPointsRange36.Level = (short)level; calib.AdcRightPointsRange36.Value = (float)p_AdcRight[level];
        level = 42;
        calib.AdcRightPointsRange42.Level = (short)level; calib.AdcRightPointsRange42.Value = (float)p_AdcRight[level];

        level = -12;
        calib.DacLeftPointsRangeM12.Level = (short)level; calib.DacLeftPointsRangeM12.Value = (float)p_DacLeft[level];
        level = -2;
        calib.DacLeftPointsRangeM2.Level = (short)level; calib.DacLeftPointsRangeM2.Value = (float)p_DacLeft[level];
        level = 8;
        calib.DacLeftPointsRange8.Level = (short)level; calib.DacLeftPointsRange8.Value = (float)p_DacLeft[level];
        level = 18;
        calib.DacLeftPointsRange18.Level = (short)level; calib.DacLeftPointsRange18.Value = (float)p_DacLeft[level];

        level = -12;
        calib.DacRightPointsRangeM12.Level = (short)level; calib.DacRightPointsRangeM12.Value = (float)p_DacRight[level];
        level = -2;
        calib.DacRightPointsRangeM2.Level = (short)level; calib.DacRightPointsRangeM2.Value = (float)p_DacRight[level];
        level = 8;
        calib.DacRightPointsRange8.Level = (short)level; calib.DacRightPointsRange8.Value = (float)p_DacRight[level];
        level = 18;
        calib.DacRightPointsRange18.Level = (short)level; calib.DacRightPointsRange18.Value = (float)p_DacRight[level];

        calib.FlashDataVersion = 0;
        calib.HardwareRevision = hardwareRevision;
        calib.Barker2 = 0xDEAD0011;

        return calib.ToBytes();
    }

    /// <summary>
    /// Sequential with Pack = 1 places the fields in declaration order with no padding. Offsets are
    /// therefore fixed: FlashDataVersion at 0, Barker1 at 12, the first point at 24 and Barker2 at
    /// 168. Multi-byte fields are written in the host's native byte order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [Serializable]
    private struct FlashDataVersion0
    {
        public UInt32 FlashDataVersion;
        public UInt32 HardwareRevision;
        public UInt32 BuildGroup;

        public UInt32 Barker1;

        public UInt32 AdcRanges;
        public UInt32 DacRanges;

        public DataPoint AdcLeftPointsRange0;
        public DataPoint AdcRightPointsRange0;
        public DataPoint AdcLeftPointsRange6;
        public DataPoint AdcRightPointsRange6;
        public DataPoint AdcLeftPointsRange12;
        public DataPoint AdcRightPointsRange12;
        public DataPoint AdcLeftPointsRange18;
        public DataPoint AdcRightPointsRange18;
        public DataPoint AdcLeftPointsRange24;
        public DataPoint AdcRightPointsRange24;
        public DataPoint AdcLeftPointsRange30;
        public DataPoint AdcRightPointsRange30;
        public DataPoint AdcLeftPointsRange36;
        public DataPoint AdcRightPointsRange36;
        public DataPoint AdcLeftPointsRange42;
        public DataPoint AdcRightPointsRange42;

        public DataPoint DacLeftPointsRangeM12;
        public DataPoint DacRightPointsRangeM12;

        public DataPoint DacLeftPointsRangeM2;
        public DataPoint DacRightPointsRangeM2;

        public DataPoint DacLeftPointsRange8;
        public DataPoint DacRightPointsRange8;

        public DataPoint DacLeftPointsRange18;
        public DataPoint DacRightPointsRange18;

        public UInt32 Barker2;
    }

    /// <summary>
    /// Packed to six bytes: the 16-bit Level at offset 0 and the 32-bit float Value at offset 2.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [Serializable]
    private struct DataPoint
    {
        public Int16 Level;
        public float Value;
    }

    static public byte[] ToBytes<T>(this T str) where T : struct
    {
        // Marshal.SizeOf uses the marshalled layout, which for these packed structs is the byte
        // count of the flash image.
        int size = Marshal.SizeOf(str);
        byte[] buffer = new byte[size];
        IntPtr ptr = Marshal.AllocHGlobal(size);
        // The unmanaged copy is read into the managed buffer and freed before returning, so the
        // caller holds only the array.
        Marshal.StructureToPtr(str, ptr, true);
        Marshal.Copy(ptr, buffer, 0, size);
        Marshal.FreeHGlobal(ptr);

        return buffer;
    }

    private static void ParseFlashData(byte[] data,
                                            out Dictionary<Int32, Double> p_AdcLeft,
                                            out Dictionary<Int32, Double> p_AdcRight,
                                            out Dictionary<Int32, Double> p_DacLeft,
                                            out Dictionary<Int32, Double> p_DacRight)
    {
        // FromBytes runs before the CRC check and needs at least 172 bytes. It reads only the
        // struct's span, while the checks below use the whole array.
        FlashDataVersion0 calib = FromBytes<FlashDataVersion0>(data);

        // Expects a 512-byte page: the CRC span comes from data.Length, but the stored CRC is read
        // from fixed offsets 510 and 511, and these only line up at that size.
        UInt16 crc = ComputeCrc16(data,data.Length-2);
        UInt16 newCrc = (UInt16)((data[510] << 8) + data[511]);
        if (crc != newCrc)
            throw new CalibrationException("Firmware data failed CRC check");

        // The checks run in the order CRC, version, Barker1, Barker2, and the first failure throws
        // CalibrationException.
        if (calib.FlashDataVersion != 0)
            throw new CalibrationException("Flash data version not supported");
        
        if (calib.Barker1 != 0xDEAD0023)
            throw new CalibrationException("Barker code #1 incorrect");
        if (calib.Barker2 != 0xDEAD0011)
            throw new CalibrationException("Barker code #2 incorrect");

        // From here the out parameters are replaced one by one. A duplicate Level in the page
        // makes Add throw ArgumentException after some tables have already been replaced.
        p_AdcLeft = new Dictionary<int, double>();
        p_AdcLeft.Add(calib.AdcLeftPointsRange0.Level, (Double)(calib.AdcLeftPointsRange0.Value));
        p_AdcLeft.Add(calib.AdcLeftPointsRange6.Level, (Double)(calib.AdcLeftPointsRange6.Value));
        p_AdcLeft.Add(calib.AdcLeftPointsRange12.Level, (Double)(calib.AdcLeftPointsRange12.Value));
        p_AdcLeft.Add(calib.AdcLeftPointsRange18.Level, (Double)(calib.AdcLeftPointsRange18.Value));
        p_AdcLeft.Add(calib.AdcLeftPointsRange24.Level, (Double)(calib.AdcLeftPointsRange24.Value));
        p_AdcLeft.Add(calib.AdcLeftPointsRange30.Level, (Double)(calib.AdcLeftPointsRange30.Value));
        p_AdcLeft.Add(calib.AdcLeftPointsRange36.Level, (Double)(calib.AdcLeftPointsRange36.Value));
        p_AdcLeft.Add(calib.AdcLeftPointsRange42.Level, (Double)(calib.AdcLeftPointsRange42.Value));

        p_AdcRight = new Dictionary<int, double>();
        p_AdcRight.Add(calib.AdcRightPointsRange0.Level, (Double)(calib.AdcRightPointsRange0.Value));
        p_AdcRight.Add(calib.AdcRightPointsRange6.Level, (Double)(calib.AdcRightPointsRange6.Value));
        p_AdcRight.Add(calib.AdcRightPointsRange12.Level, (Double)(calib.AdcRightPointsRange12.Value));
        p_AdcRight.Add(calib.AdcRightPointsRange18.Level, (Double)(calib.AdcRightPointsRange18.Value));
        p_AdcRight.Add(calib.AdcRightPointsRange24.Level, (Double)(calib.AdcRightPointsRange24.Value));
        p_AdcRight.Add(calib.AdcRightPointsRange30.Level, (Double)(calib.AdcRightPointsRange30.Value));
        p_AdcRight.Add(calib.AdcRightPointsRange36.Level, (Double)(calib.AdcRightPointsRange36.Value));
        p_AdcRight.Add(calib.AdcRightPointsRange42.Level, (Double)(calib.AdcRightPointsRange42.Value));

        p_DacLeft = new Dictionary<int, double>();
        p_DacLeft.Add(calib.DacLeftPointsRangeM12.Level, (Double)(calib.DacLeftPointsRangeM12.Value));
        p_DacLeft.Add(calib.DacLeftPointsRangeM2.Level, (Double)(calib.DacLeftPointsRangeM2.Value));
        p_DacLeft.Add(calib.DacLeftPointsRange8.Level, (Double)(calib.DacLeftPointsRange8.Value));
        p_DacLeft.Add(calib.DacLeftPointsRange18.Level, (Double)(calib.DacLeftPointsRange18.Value));

        p_DacRight = new Dictionary<int, double>();
        p_DacRight.Add(calib.DacRightPointsRangeM12.Level, (Double)(calib.DacRightPointsRangeM12.Value));
        p_DacRight.Add(calib.DacRightPointsRangeM2.Level, (Double)(calib.DacRightPointsRangeM2.Value));
        p_DacRight.Add(calib.DacRightPointsRange8.Level, (Double)(calib.DacRightPointsRange8.Value));
        p_DacRight.Add(calib.DacRightPointsRange18.Level, (Double)(calib.DacRightPointsRange18.Value));

    }

    static public T FromBytes<T>(this byte[] bytes) where T : struct
    {
        // new T() creates a default instance only to size the type. The first typeSize bytes of
        // the array are copied, and an array shorter than that makes Marshal.Copy throw.
        var typeSize = Marshal.SizeOf(new T());

        IntPtr ptr = Marshal.AllocHGlobal(typeSize);
        try
        {
            Marshal.Copy(bytes, 0, ptr, typeSize);
            return Marshal.PtrToStructure<T>(ptr);
        }
        finally
        {
            Marshal.FreeHGlobal(ptr);
        }
    }

    /// <summary>
    /// CRC-16, polynomial 0x8005, initial value 0, most significant bit first
    /// </summary>
    /// <param name="buffer"></param>
    /// <param name="len"></param>
    /// <returns></returns>
    public static ushort ComputeCrc16(byte[] buffer, int len)
    {
        int byteIndex;
        int bitIndex;
        // No reflection and no final XOR: the register starts at 0 and is returned as is after
        // masking.
        int crc = 0x0000; // Initial value

        for (byteIndex = 0; byteIndex < len; byteIndex++)
        {
            // Each byte enters the top of the 16-bit register. crc is an int and is not masked
            // inside the loop, but bits shifted above bit 15 never flow back down, so the mask at
            // the end is enough.
            crc ^= (buffer[byteIndex] << 8); // XOR byte into most sig. byte of crc

            for (bitIndex = 8; bitIndex > 0; bitIndex--) // Loop over each bit
            {
                // Example for the single byte 0x01: the register goes 0x0100, 0x0200, … 0x8000
                // over seven shifts. The eighth shift sees bit 15 set and gives 0x10000 ^ 0x8005,
                // which masks to 0x8005.
                if ((crc & 0x8000) == 0x8000)
                    crc = (crc << 1) ^ 0x8005;
                else
                    crc = (crc << 1);
            }
        }
        
        return (ushort)(crc & 0xFFFF);
    }

}
