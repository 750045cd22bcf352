// Stand-in for the USB audio analyzer (VID 0x16C0 / PID 0x4E37) behind the LibUsbDotNet stand-in: no such
// device is attached to these machines. What it does is worked out from what the project's code expects of
// it (UsbConnection.cs, AnalyzerDevice.cs, Acquisition.cs, Utils/FlashCalibration.cs, LogDecoder.cs):
// - EP01 OUT takes 5-byte register commands [register][value, big-endian]; register + 0x80 asks for a
//   register, answered on EP01 IN as 4 bytes, big-endian.
// - Registers: 0 echo; 5 input range (0..7 = 0..42 dBV full scale); 6 output range (0..3 = -12, -2, 8,
//   18 dBV full scale); 8 stream control (0 stop, 1 DAC, 2 ADC, 5 DAC and ADC); 9 sample rate (0..2 = 48,
//   96, 192 kHz; bit 31 flushes the streams); 10 aux stream on EP03; 13 memory select (1 log, 16 + 2p read
//   flash page p, 32 + 2p write flash page p); 1 write unlock of pages 1..3; 14 flash word in; 25 flash word
//   out; 21/20 log length/word; 16 firmware version; 27 hardware id; 28 firmware id; 29 serial number; 30
//   status (bit 4 = streaming); 17/18/19/22 supply mV, current mA, power mW, input frequency x10.
// - EP02 carries stereo frames of two little-endian int32 (left, right). What goes out to the DAC comes back
//   from the ADC 150 frames later (the latency the program chops off), scaled by the output range R and the
//   input range M: ADC = clip(DAC * 10^((R - M) / 20)), plus the ADC's own noise. Streams run at the sample
//   rate; a stop completes the outstanding transfers with 0 bytes.
// - Like a real unit, its DAC plays DacGainDb above and its ADC reads AdcGainDb above the nominal ranges;
//   flash page 0 holds, from the factory, the calibration (Utils/FlashCalibration.cs format) that corrects them.
// - Flash: 8 pages of 512 bytes, blank (0xFF) at power-up but for page 0, kept for the life of the process.

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace LibUsbDotNet.Main
{
    /// <summary>
    /// The emulated analyzer; one unit per process.
    /// </summary>
    public sealed class AnalyzerEmulator
    {
        internal const int VendorId = 0x16C0;
        internal const int ProductId = 0x4E37;

        // The unit's own identity: the firmware version the program expects (AppDefaults.ExpectedFirmwareVersion),
        // the hardware and firmware ids its About box marks as the expected ones, a serial number and its supply.
        private const uint FirmwareVersion = 42;
        private const uint HardwareId = 0x40000040;
        private const uint FirmwareId = 44260099;
        private const uint SerialNumber = 40210;
        private const uint SupplyMillivolts = 5000;
        private const uint CurrentMilliamps = 300;

        private const int PageSize = 512;
        private const int LatencyFrames = 150;
        private const uint FlashUnlockKey = 0xBADFACE8;
        private static readonly int[] OutputRangesDbv = { -12, -2, 8, 18 };
        private const double DacGainDb = 0.25;
        private const double AdcGainDb = 0.33;

        // ADC noise (RMS, relative to full scale): about -118 dBV on the 0 dBV input range
        private static readonly double NoiseRms = Math.Pow(10, -118 / 20.0) / Math.Sqrt(2) * int.MaxValue;
        private static readonly double Hysteresis = int.MaxValue * 0.001;
        // after the static fields above: the constructor uses them
        internal static readonly AnalyzerEmulator Instance = new AnalyzerEmulator();

        private readonly object sync = new object();
        private readonly uint[] registers = new uint[128];
        private readonly byte[][] flash = new byte[8][];
        private readonly Dictionary<byte, List<UsbTransfer>> pending = new Dictionary<byte, List<UsbTransfer>>();
        private readonly Queue<byte[]> replies = new Queue<byte[]>();
        private readonly int[] latency = new int[2 * LatencyFrames];
        private readonly Queue<double> external = new Queue<double>();
        private readonly Random random = new Random();

        private int inputRange = 7;
        private int outputRange = 0;
        private int rateCode = 0;
        private uint streamMode;
        private bool auxOn;
        private double streamCredit;
        private double auxCredit;
        private int latencyIndex;
        private uint memorySelect;
        private int memoryPointer;
        private bool flashUnlocked;
        private byte[] logImage = new byte[0];
        private long crossings;
        private long countedFrames;
        private bool armed;

        private AnalyzerEmulator()
        {
            for (int i = 0; i < flash.Length; i++)
            {
                flash[i] = new byte[PageSize];
                for (int j = 0; j < PageSize; j++)
                {
                    flash[i][j] = 0xFF;
                }
            }
            flash[0] = FactoryCalibration();
            Thread pump = new Thread(Run);
            pump.IsBackground = true;
            pump.Name = "AnalyzerEmulator";
            pump.Start();
        }

        /// <summary>
        /// Page 0 as the factory writes it: header, ADC deltas (the ADC full scale reads as half the range's
        /// peak: 20 log10(2 sqrt 2) dB, less the ADC's gain error) and DAC deltas per range, left and right,
        /// barker codes, CRC-16 (polynomial 0x8005) big-endian in the last two bytes
        /// </summary>
        private static byte[] FactoryCalibration()
        {
            byte[] page = new byte[PageSize];
            uint[] header = { 0, HardwareId, 0, 0xDEAD0023, 8, 4 };
            for (int i = 0; i < header.Length; i++)
            {
                BitConverter.GetBytes(header[i]).CopyTo(page, 4 * i);
            }
            int offset = 4 * header.Length;
            for (int level = 0; level <= 42 + OutputRangesDbv.Length * 6; level += 6)
            {
                bool adc = level <= 42;
                short rangeDbv = (short)(adc ? level : OutputRangesDbv[(level - 48) / 6]);
                float delta = (float)(adc ? 20 * Math.Log10(2 * Math.Sqrt(2)) - AdcGainDb : -DacGainDb);
                for (int channel = 0; channel < 2; channel++, offset += 6)
                {
                    BitConverter.GetBytes(rangeDbv).CopyTo(page, offset);
                    BitConverter.GetBytes(delta).CopyTo(page, offset + 2);
                }
            }
            BitConverter.GetBytes(0xDEAD0011).CopyTo(page, offset);
            int crc = 0;
            for (int i = 0; i < PageSize - 2; i++)
            {
                crc ^= page[i] << 8;
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? (crc << 1) ^ 0x8005 : crc << 1;
                }
            }
            page[PageSize - 2] = (byte)(crc >> 8);
            page[PageSize - 1] = (byte)crc;
            return page;
        }

        /// <summary>
        /// Test hook: an outside signal (volts at the left and right inputs, same length) that the ADC adds,
        /// sample by sample, to the next frames it converts, until the stream stops.
        /// </summary>
        public static void FeedInput(double[] leftVolts, double[] rightVolts)
        {
            AnalyzerEmulator device = Instance;
            lock (device.sync)
            {
                for (int i = 0; i < leftVolts.Length; i++)
                {
                    device.external.Enqueue(leftVolts[i]);
                    device.external.Enqueue(rightVolts[i]);
                }
            }
        }

        private int SampleRate
        {
            get { return 48000 << rateCode; }
        }

        private List<UsbTransfer> Pending(byte endpoint)
        {
            List<UsbTransfer> list;
            if (!pending.TryGetValue(endpoint, out list))
            {
                list = new List<UsbTransfer>();
                pending.Add(endpoint, list);
            }
            return list;
        }

        #region Transfers
        internal void Submit(UsbTransfer transfer)
        {
            lock (sync)
            {
                if (transfer.Endpoint == (byte)WriteEndpointID.Ep01)
                {
                    if (transfer.Length >= 5)
                    {
                        Command(transfer.Buffer, transfer.Offset);
                    }
                    transfer.Transferred = transfer.Length;
                    Finish(transfer, ErrorCode.None);
                }
                else
                {
                    Pending(transfer.Endpoint).Add(transfer);
                    AnswerRequests();
                }
                Monitor.PulseAll(sync);
            }
        }

        internal ErrorCode Wait(UsbTransfer transfer, out int transferredCount)
        {
            lock (sync)
            {
                Stopwatch waited = Stopwatch.StartNew();
                while (!transfer.IsDone)
                {
                    int remaining = transfer.Timeout - (int)waited.ElapsedMilliseconds;
                    if (remaining <= 0)
                    {
                        Pending(transfer.Endpoint).Remove(transfer);
                        Finish(transfer, ErrorCode.IoTimedOut);
                        break;
                    }
                    Monitor.Wait(sync, remaining);
                }
                transferredCount = transfer.Transferred;
                return transfer.Result;
            }
        }

        private void Finish(UsbTransfer transfer, ErrorCode result)
        {
            transfer.Result = result;
            transfer.IsDone = true;
            Monitor.PulseAll(sync);
        }

        private void CancelPending(byte endpoint)
        {
            foreach (UsbTransfer transfer in Pending(endpoint))
            {
                transfer.Transferred = 0;
                Finish(transfer, ErrorCode.IoCancelled);
            }
            Pending(endpoint).Clear();
        }

        /// <summary>
        /// The first transfer of a queue that still has room for a frame
        /// </summary>
        private UsbTransfer Head(List<UsbTransfer> queue)
        {
            while (queue.Count > 0 && queue[0].Length - queue[0].Transferred < 8)
            {
                Finish(queue[0], ErrorCode.None);
                queue.RemoveAt(0);
            }
            return queue.Count > 0 ? queue[0] : null;
        }

        private void Advance(List<UsbTransfer> queue, UsbTransfer transfer)
        {
            transfer.Transferred += 8;
            if (transfer.Length - transfer.Transferred < 8)
            {
                queue.Remove(transfer);
                Finish(transfer, ErrorCode.None);
            }
        }

        private void AnswerRequests()
        {
            List<UsbTransfer> requests = Pending((byte)ReadEndpointID.Ep01);
            while (replies.Count > 0 && requests.Count > 0)
            {
                byte[] reply = replies.Dequeue();
                UsbTransfer transfer = requests[0];
                requests.RemoveAt(0);
                transfer.Transferred = Math.Min(reply.Length, transfer.Length);
                Array.Copy(reply, 0, transfer.Buffer, transfer.Offset, transfer.Transferred);
                Finish(transfer, ErrorCode.None);
            }
        }
        #endregion

        #region Registers
        private void Command(byte[] buffer, int offset)
        {
            int register = buffer[offset];
            uint value = (uint)(buffer[offset + 1] << 24 | buffer[offset + 2] << 16 | buffer[offset + 3] << 8 | buffer[offset + 4]);
            if (register >= 0x80)
            {
                uint answer = ReadRegister(register - 0x80);
                replies.Enqueue(new byte[] { (byte)(answer >> 24), (byte)(answer >> 16), (byte)(answer >> 8), (byte)answer });
                AnswerRequests();
            }
            else
            {
                WriteRegister(register, value);
            }
        }

        private void WriteRegister(int register, uint value)
        {
            switch (register)
            {
                case 1:
                    if (value == FlashUnlockKey && memorySelect >= 32)
                    {
                        flashUnlocked = true;
                    }
                    break;
                case 5:
                    if (value < 8)
                    {
                        inputRange = (int)value;
                    }
                    break;
                case 6:
                    if (value < 4)
                    {
                        outputRange = (int)value;
                    }
                    break;
                case 8:
                    SetStreamMode(value);
                    break;
                case 9:
                    if ((value & 0x80000000U) != 0)
                    {
                        SetStreamMode(0);
                        SetAux(false);
                        registers[8] = 0;
                        registers[10] = 0;
                        value = (uint)rateCode;
                    }
                    else if (value < 3)
                    {
                        rateCode = (int)value;
                    }
                    break;
                case 10:
                    SetAux(value != 0);
                    break;
                case 13:
                    memorySelect = value;
                    memoryPointer = 0;
                    flashUnlocked = value == 32;
                    if (value == 1)
                    {
                        logImage = BuildLog();
                    }
                    break;
                case 14:
                    ProgramWord(value);
                    break;
            }
            registers[register] = value;
        }

        private uint ReadRegister(int register)
        {
            switch (register)
            {
                case 16:
                    return FirmwareVersion;
                case 17:
                    return SupplyMillivolts;
                case 18:
                    return CurrentMilliamps;
                case 19:
                    return SupplyMillivolts * CurrentMilliamps / 1000;
                case 20:
                    return NextLogWord();
                case 21:
                    return (uint)logImage.Length;
                case 22:
                    return MeasuredFrequency();
                case 25:
                    return NextFlashWord();
                case 27:
                    return HardwareId;
                case 28:
                    return FirmwareId;
                case 29:
                    return SerialNumber;
                case 30:
                    return streamMode != 0 || auxOn ? 0x10U : 0U;
                default:
                    return registers[register];
            }
        }

        /// <summary>
        /// Frequency (x10) of the left input over the frames captured since the last read
        /// </summary>
        private uint MeasuredFrequency()
        {
            uint tenths = countedFrames == 0 ? 0 : (uint)Math.Round(10.0 * crossings * SampleRate / countedFrames);
            crossings = 0;
            countedFrames = 0;
            return tenths;
        }
        #endregion

        #region Flash and log
        private void ProgramWord(uint value)
        {
            if (memorySelect < 32 || memorySelect > 38 || (memorySelect & 1) != 0 || !flashUnlocked || memoryPointer >= PageSize / 4)
            {
                return;
            }
            byte[] page = flash[(memorySelect - 32) / 2];
            if (memoryPointer == 0)
            {
                // programming a page starts with erasing it
                for (int i = 0; i < PageSize; i++)
                {
                    page[i] = 0xFF;
                }
            }
            Array.Copy(BitConverter.GetBytes(value), 0, page, memoryPointer * 4, 4);
            memoryPointer++;
        }

        private uint NextFlashWord()
        {
            if (memorySelect < 16 || memorySelect > 30 || (memorySelect & 1) != 0)
            {
                return 0xFFFFFFFFU;
            }
            byte[] page = flash[(memorySelect - 16) / 2];
            uint word = BitConverter.ToUInt32(page, (memoryPointer % (PageSize / 4)) * 4);
            memoryPointer++;
            return word;
        }

        private uint NextLogWord()
        {
            if (memorySelect != 1 || memoryPointer * 4 + 4 > logImage.Length)
            {
                return 0;
            }
            uint word = BitConverter.ToUInt32(logImage, memoryPointer * 4);
            memoryPointer++;
            return word;
        }

        /// <summary>
        /// The firmware log in the format LogDecoder reads: header (payload offset, version, check value
        /// 0xDEADBEEF, payload size, shift, note count, note size); this unit logs no notes and no events.
        /// </summary>
        private byte[] BuildLog()
        {
            byte[] log = new byte[20];
            log[0] = (byte)log.Length;
            log[2] = 1;
            Array.Copy(BitConverter.GetBytes(0xDEADBEEFU), 0, log, 8, 4);
            return log;
        }
        #endregion

        #region Streams
        private void SetStreamMode(uint mode)
        {
            if (mode == 0)
            {
                CancelPending((byte)WriteEndpointID.Ep02);
                CancelPending((byte)ReadEndpointID.Ep02);
                // the outside signal lasts as long as the stream it was fed into
                if (streamMode != 0)
                {
                    external.Clear();
                }
            }
            else if ((mode & 6) != 0)
            {
                // the capture starts with nothing on the way from the DAC
                Array.Clear(latency, 0, latency.Length);
                latencyIndex = 0;
            }
            streamMode = mode;
            streamCredit = 0;
        }

        private void SetAux(bool on)
        {
            if (!on)
            {
                CancelPending((byte)WriteEndpointID.Ep03);
            }
            auxOn = on;
            auxCredit = 0;
        }

        /// <summary>
        /// Runs the streams at the sample rate
        /// </summary>
        private void Run()
        {
            Stopwatch clock = Stopwatch.StartNew();
            double last = 0;
            lock (sync)
            {
                while (true)
                {
                    if (streamMode == 0 && !auxOn)
                    {
                        Monitor.Wait(sync);
                        last = clock.Elapsed.TotalSeconds;
                        continue;
                    }
                    Monitor.Wait(sync, 2);
                    double now = clock.Elapsed.TotalSeconds;
                    double frames = (now - last) * SampleRate;
                    double most = SampleRate * 0.05;
                    last = now;
                    if (streamMode != 0)
                    {
                        streamCredit = Math.Min(streamCredit + frames, most);
                        streamCredit -= Stream((int)streamCredit);
                    }
                    if (auxOn)
                    {
                        auxCredit = Math.Min(auxCredit + frames, most);
                        auxCredit -= Consume(Pending((byte)WriteEndpointID.Ep03), (int)auxCredit);
                    }
                }
            }
        }

        private int Consume(List<UsbTransfer> queue, int frames)
        {
            int done = 0;
            for (UsbTransfer transfer; done < frames && (transfer = Head(queue)) != null; done++)
            {
                Advance(queue, transfer);
            }
            return done;
        }

        /// <summary>
        /// Plays and captures up to the given number of frames on EP02
        /// </summary>
        private int Stream(int frames)
        {
            bool playing = (streamMode & 1) != 0;
            bool capturing = (streamMode & 6) != 0;
            List<UsbTransfer> dac = Pending((byte)WriteEndpointID.Ep02);
            List<UsbTransfer> adc = Pending((byte)ReadEndpointID.Ep02);
            double gain = Math.Pow(10, (OutputRangesDbv[outputRange] + DacGainDb + AdcGainDb - 6 * inputRange) / 20.0);
            double voltsToAdc = int.MaxValue / (Math.Sqrt(2) * Math.Pow(10, (6 * inputRange - AdcGainDb) / 20.0));
            int done = 0;
            for (; done < frames; done++)
            {
                UsbTransfer output = playing ? Head(dac) : null;
                UsbTransfer input = capturing ? Head(adc) : null;
                if (playing && output == null || capturing && input == null)
                {
                    break;
                }
                int left = 0;
                int right = 0;
                if (output != null)
                {
                    left = BitConverter.ToInt32(output.Buffer, output.Offset + output.Transferred);
                    right = BitConverter.ToInt32(output.Buffer, output.Offset + output.Transferred + 4);
                    Advance(dac, output);
                }
                // the frame played LatencyFrames ago reaches the ADC now; the ADC and its frequency counter
                // (register 22) run in every stream mode, the host gets the samples only when capturing
                int heardLeft = latency[2 * latencyIndex];
                int heardRight = latency[2 * latencyIndex + 1];
                latency[2 * latencyIndex] = left;
                latency[2 * latencyIndex + 1] = right;
                latencyIndex = (latencyIndex + 1) % LatencyFrames;
                double externalLeft = external.Count > 0 ? external.Dequeue() : 0;
                double externalRight = external.Count > 0 ? external.Dequeue() : 0;
                int adcLeft = Convert(heardLeft * gain + externalLeft * voltsToAdc);
                int adcRight = Convert(heardRight * gain + externalRight * voltsToAdc);
                if (input != null)
                {
                    Array.Copy(BitConverter.GetBytes(adcLeft), 0, input.Buffer, input.Offset + input.Transferred, 4);
                    Array.Copy(BitConverter.GetBytes(adcRight), 0, input.Buffer, input.Offset + input.Transferred + 4, 4);
                    Advance(adc, input);
                }
                countedFrames++;
                if (adcLeft < -Hysteresis)
                {
                    armed = true;
                }
                else if (armed && adcLeft > Hysteresis)
                {
                    armed = false;
                    crossings++;
                }
            }
            return done;
        }

        /// <summary>
        /// ADC conversion of one sample (in ADC counts) with the converter's noise, clipped at full scale
        /// </summary>
        private int Convert(double counts)
        {
            double u = 1.0 - random.NextDouble();
            counts += NoiseRms * Math.Sqrt(-2 * Math.Log(u)) * Math.Cos(2 * Math.PI * random.NextDouble());
            return (int)Math.Round(Math.Max(int.MinValue, Math.Min(int.MaxValue, counts)));
        }
        #endregion
    }
}
