/*
 * Drives a USB-attached analyzer by writing and reading numbered registers through UsbConnection,
 * mapping input ranges, output gain steps and sample rates onto small register codes. Open
 * connects and resets the cached gain and range, so the next range or gain request writes to the
 * hardware. SetInputRange and SetGain stamp lastChange, and Start then blocks until a settling
 * time has passed since that stamp. Calibration corrections come from CalibrationRunner's delta
 * tables, acquisition and playback go to Acquisition, and flash, log and telemetry use fixed
 * registers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using RalleTra;

internal class AnalyzerDevice : AnalyzerDeviceBase
{
    /// <summary>
    /// Set by SetInputRange when the old and new ranges lie on different sides of 18, e.g. 12 to
    /// 24; Start doubles its wait while set. Right after Open the cached range is int.MaxValue, so
    /// any range below 18 counts as a crossing.
    /// </summary>
    private bool rangeSwitched;
    private int gainSetting;
    private bool isOpen;
    private bool isEnabled;
    private bool isLocked;
    /// <summary>
    /// Time of the last range or gain write; Start measures its settling time from here.
    /// </summary>
    private DateTime lastChange = DateTime.Now;
    /// <summary>
    /// Must stay ascending: SelectOutputRange rounds up to the first step not below the request,
    /// and SetGain maps the steps in order to register 6 codes 0 to 3.
    /// </summary>
    public readonly int[] GainSteps = new int[] { -12, -2, 8, 18 };
    public readonly int[] SampleRates = new int[] { 48000, 96000, 192000 };
    /// <summary>
    /// Sentinels that match no real gain or range, so the first request after Open is never skipped
    /// as unchanged.
    /// </summary>
    private int lastGain = int.MinValue;
    private int currentRange = int.MaxValue;

    public AnalyzerDevice()
    {
        // The eight values 0 to 42 in steps of 6 are exactly the ranges SetInputRange can encode.
        this.leftBins = new int[] { 0, 6, 12, 18 };
        this.rightBins = new int[] { 24, 30, 36, 42 };
    }

    public override bool Open()
    {
        if (this.isOpen)
        {
            // A second Open throws rather than reconnecting.
            throw new CalibrationException(Strings.Get(16066));
        }
        try
        {
            // Any exception from connecting or from ResetCounters is swallowed and reported as a
            // false return with isOpen cleared.
            if (!UsbConnection.Connect(0x16C0, 0x4E37))
            {
                this.isOpen = false;
                return false;
            }
            this.isOpen = true;
            this.ResetCounters();
            this.lastGain = int.MinValue;
            this.currentRange = int.MaxValue;
            return this.isOpen;
        }
        catch
        {
        }
        this.isOpen = false;
        return false;
    }

    public override void Close()
    {
        if (this.isOpen)
        {
            try
            {
                // Leaves the input at its largest range before closing; errors are ignored so
                // isOpen is still cleared.
                this.SetInputRange(this.AllBins.Max());
            }
            catch
            {
            }
        }
        this.isOpen = false;
    }

    public override bool IsOpen
    {
        get
        {
            return this.isOpen;
        }
    }

    public void ResetCounters()
    {
        UsbConnection.WriteRegister(8, 0U);
        UsbConnection.WriteRegister(10, 0U);
    }

    public override void Reset()
    {
        if (this.isOpen && UsbConnection.IsConnected)
        {
            try
            {
                // Writes a test word to register 0 and reads it back; the value read is not
                // compared, so only an exception marks the device closed.
                UsbConnection.WriteRegister(0, 0x12345678U);
                UsbConnection.ReadRegister(0);
            }
            catch (Exception)
            {
                this.isOpen = false;
            }
        }
        else
        {
            this.isOpen = false;
        }
    }

    public override double GetClipLevel()
    {
        // 10^1.625 is about 42.17; times the square root of 2 gives about 59.64, the same for
        // every range.
        return Math.Pow(10d, 1.625) * Math.Sqrt(2d);
    }

    public override void SetInputRange(int range)
    {
        if (!this.AllBins.Contains(range))
        {
            throw new CalibrationException(Strings.Get(16035));
        }
        // InputRange is recorded even when the hardware already holds this range; the early return
        // then leaves lastChange alone, so Start does not wait again.
        this.InputRange = range;
        if (range == this.currentRange)
        {
            return;
        }
        this.lastChange = DateTime.Now;
        this.rangeSwitched = false;
        if (range < 18 && this.currentRange >= 18 || range >= 18 && this.currentRange < 18)
        {
            this.rangeSwitched = true;
        }
        // Register 5 gets range divided by 6: range 0 gives code 0, range 42 gives code 7.
        switch (range)
        {
            case 0:
                UsbConnection.WriteRegister(5, 0U);
                break;
            case 6:
                UsbConnection.WriteRegister(5, 1U);
                break;
            case 12:
                UsbConnection.WriteRegister(5, 2U);
                break;
            case 18:
                UsbConnection.WriteRegister(5, 3U);
                break;
            case 24:
                UsbConnection.WriteRegister(5, 4U);
                break;
            case 30:
                UsbConnection.WriteRegister(5, 5U);
                break;
            case 36:
                UsbConnection.WriteRegister(5, 6U);
                break;
            case 42:
                UsbConnection.WriteRegister(5, 7U);
                break;
            default:
                throw new CalibrationException(Strings.Get(16004));
        }
        this.currentRange = range;
    }

    public override void Start()
    {
        // Waits 0.25 s after the last change, or 0.5 s after a crossing of 18, polling every 20
        // ms; if the change is older it returns at once.
        double settleSeconds = 0.25;
        if (this.rangeSwitched)
        {
            settleSeconds = settleSeconds * 2d;
        }
        while (DateTime.Now.Subtract(this.lastChange).TotalSeconds < settleSeconds)
        {
            Thread.Sleep(20);
        }
    }

    public override void GetOutputCorrection(int range, out double left, out double right)
    {
        // Deltas are in decibels per range; a range missing from the table uses 0 dB.
        left = SignalExtensions.FromDecibels(CalibrationRunner.GetValueOrDefault<int, double>(CalibrationRunner.SecondPhaseXDeltas, range, 0d));
        right = SignalExtensions.FromDecibels(CalibrationRunner.GetValueOrDefault<int, double>(CalibrationRunner.SecondPhaseYDeltas, range, 0d));
    }

    public override void GetInputCorrection(int range, out double left, out double right)
    {
        left = SignalExtensions.FromDecibels(CalibrationRunner.GetValueOrDefault<int, double>(CalibrationRunner.FirstPhaseXDeltas, range, 0d));
        right = SignalExtensions.FromDecibels(CalibrationRunner.GetValueOrDefault<int, double>(CalibrationRunner.FirstPhaseYDeltas, range, 0d));
    }

    public override double GetScale(int range)
    {
        // Range 12 gives FromDecibels(-15).
        return SignalExtensions.FromDecibels(-range - 3);
    }

    public override void SelectOutputRange(double level, out int gain)
    {
        // Adds 18 to the rounded level and rounds up to a step: level -5 gives 13 and then 18,
        // level -25 gives -7 and then -2, level 3 gives 21, clamped to 18. Math.Round rounds
        // halves to even, so -4.5 becomes -4.
        gain = (int)Math.Round(level) + 18;
        if (gain > this.GainSteps.Max())
        {
            gain = this.GainSteps.Max();
        }
        for (int i = 0; i < this.GainSteps.Length; i++)
        {
            if (gain <= this.GainSteps[i])
            {
                gain = this.GainSteps[i];
                break;
            }
        }
        // The register is written only when the step changes, but lastGain is updated every time.
        if (gain != this.lastGain)
        {
            this.SetGain(gain);
            this.gainSetting = gain;
        }
        this.lastGain = gain;
    }

    private void SetGain(int gain)
    {
        // Gain changes reset the settling clock without touching rangeSwitched.
        this.lastChange = DateTime.Now;
        switch (gain)
        {
            case -12:
                UsbConnection.WriteRegister(6, 0U);
                return;
            case -2:
                UsbConnection.WriteRegister(6, 1U);
                return;
            case 8:
                UsbConnection.WriteRegister(6, 2U);
                return;
            case 18:
                UsbConnection.WriteRegister(6, 3U);
                return;
            default:
                throw new CalibrationException(Strings.Get(16230));
        }
    }

    public override int GetOutputRange()
    {
        return this.gainSetting;
    }

    public override void SetSampleRate(int sampleRate)
    {
        if (!this.SampleRates.Contains(sampleRate))
        {
            throw new CalibrationException(Strings.Get(16266));
        }
        // The rate is stored in the shared settings before the stop frequency is checked.
        AppState.AppSettings.AcqSettings.SampleRate = sampleRate;
        if (AppState.AppSettings.MeasureStopFreq > sampleRate * 0.5)
        {
            // The stop frequency is capped at half the sample rate, rounded to 0.01; at 48000 it
            // becomes 24000, and the user is told of the change.
            double stopFreq = Math.Round(AppState.AppSettings.AcqSettings.SampleRate * 0.5 * 100d) / 100d;
            MessageBox.Show(Strings.Get(16180) + Utils.ToCompactString(AppState.AppSettings.MeasureStopFreq, 3) + Strings.Get(16345) + Utils.ToCompactIntString(AppState.AppSettings.AcqSettings.SampleRate, 3) + Strings.Get(16380) + Utils.ToCompactString(stopFreq, 3));
            AppState.AppSettings.MeasureStopFreq = stopFreq;
        }
        switch (sampleRate)
        {
            case 48000:
                // Register 9 codes 0, 1 and 2 select the three rates in SampleRates order.
                UsbConnection.WriteRegister(9, 0U);
                return;
            case 96000:
                UsbConnection.WriteRegister(9, 1U);
                return;
            case 192000:
                UsbConnection.WriteRegister(9, 2U);
                return;
        }
    }

    public override bool IsEnabled
    {
        get
        {
            return this.isEnabled;
        }
        set
        {
            this.isEnabled = value;
        }
    }

    public bool IsLocked
    {
        get
        {
            return this.isLocked;
        }
        set
        {
            this.isLocked = value;
        }
    }

    public bool AcquisitionAllowed
    {
        get
        {
            return !this.isLocked;
        }
    }

    // Left is the first word of a frame in both directions
    public bool IsOutputSwapped(AcqSettings settings)
    {
        return false;
    }

    public bool IsInputSwapped(AcqSettings settings)
    {
        return false;
    }

    public override void Configure(Command command, int value)
    {
    }

    public virtual AcquisitionResult RunAcquisition(IProgress<string> progress, AcqSettings settings, CancellationToken token, double[] left = null, double[] right = null)
    {
        return Acquisition.Acquire(progress, settings, token, left, right);
    }

    public override AcquisitionResult AcquireTriggered(IProgress<double> progress, AcqSettings settings, double value, Acquisition.TriggerCallback trigger, Acquisition.CompletionCallback completion, CancellationToken token)
    {
        return Acquisition.AcquireSweep(progress, settings, value, trigger, completion, token);
    }

    public override void Play(AcqSettings settings, CancellationToken token, PlaybackData playback)
    {
        if (playback != null)
        {
            // Bypasses the rounding in SelectOutputRange, so OutputRangeDbv must already be one of
            // GainSteps or SetGain throws. Both caches are synced, so a later identical request is
            // not rewritten.
            this.SetGain(playback.OutputRangeDbv);
            this.gainSetting = this.lastGain = playback.OutputRangeDbv;
            Acquisition.StreamFromBuffer(settings, token, playback);
        }
        else
        {
            Acquisition.StreamDual(settings, token);
        }
    }

    public override void StreamAux(AcqSettings settings, CancellationToken token)
    {
        Acquisition.RunContinuousStream(settings, token);
    }

    public override double GetSupplyVoltage()
    {
        // The raw register value is divided by 1000; GetFrequency divides register 22 by 10.
        return UsbConnection.ReadRegister(17) / 1000d;
    }

    public override double GetCurrent()
    {
        return UsbConnection.ReadRegister(18) / 1000d;
    }

    public override double GetPower()
    {
        return UsbConnection.ReadRegister(19) / 1000d;
    }

    public override double GetFrequency()
    {
        return UsbConnection.ReadRegister(22) / 10d;
    }

    public override byte[] ReadLog()
    {
        uint[] words = new uint[0];
        ushort length = 0;
        if (UsbConnection.IsConnected)
        {
            // Writing 1 to register 13 prepares the log; register 21 gives its byte count,
            // truncated to 16 bits, which must be a multiple of 4.
            UsbConnection.WriteRegister(13, 1U);
            length = (ushort)UsbConnection.ReadRegister(21);
            if ((length & 3) > 0)
            {
                throw new CalibrationException(Strings.Get(15432));
            }
            words = new uint[length / 4];
            // A length of 12 reads 3 words from register 20 and returns 12 bytes; when not
            // connected the result is an empty array.
            for (int i = 0; i < length / 4; i++)
            {
                words[i] = UsbConnection.ReadRegister(20);
            }
        }
        byte[] data = new byte[length];
        // BlockCopy lays each word out in the machine's byte order.
        Buffer.BlockCopy(words, 0, data, 0, data.Length);
        return data;
    }

    public override byte[] ReadFlashPage(uint page)
    {
        int pageSize = 512;
        // Pages are masked to 0 to 7, and the command is 16 plus twice the page, e.g. page 3 gives
        // 22; 128 words are then read from register 25.
        page = page & 7U;
        byte[] data = new byte[pageSize];
        UsbConnection.WriteRegister(13, 16U + (page << 1));
        for (int i = 0; i < pageSize / 4; i++)
        {
            byte[] word = BitConverter.GetBytes(UsbConnection.ReadRegister(25));
            Array.Copy(word, 0, data, i * 4, 4);
        }
        return data;
    }

    public override void WriteFlashPage(uint page, byte[] data)
    {
        int pageSize = 512;
        // Data must be exactly 512 bytes, sent as 128 words to register 14.
        if (data.Length != pageSize)
        {
            throw new CalibrationException(Strings.Get(15380));
        }
        // Pages are masked to 0 to 3, so page 5 becomes 1; the command is 32 plus twice the page,
        // and pages other than 0 get an extra write to register 1 before the data.
        page = page & 3U;
        UsbConnection.WriteRegister(13, 32U + (page << 1));
        if (page != 0U)
        {
            UsbConnection.WriteRegister(1, 0xBADFACE8U);
        }
        for (int i = 0; i < pageSize / 4; i++)
        {
            UsbConnection.WriteRegister(14, BitConverter.ToUInt32(data, i * 4));
        }
    }

    public override void Flush()
    {
        // Sets the top bit of register 9, the register SetSampleRate also writes.
        UsbConnection.WriteRegister(9, 0x80000000U);
    }

    //Waits to power up and be initialized
    public override bool IsReady()
    {
        try
        {
            // Returns true whenever both writes to register 15 succeed, after a one-second pause;
            // failures are logged and give false.
            UsbConnection.WriteRegister(15, 0xDEADBEEF);
            UsbConnection.WriteRegister(15, 0xCAFEBABE);
            // Wait 1sec
            Thread.Sleep(1000);
            return true;
        }
        catch (Exception e)
        {
            Log2.LogLine("RalleTra_Init - Cannot initialize RalleTra! " + e.Message);
        }

        return false;
    }

    public override bool Upload(byte[] firmware, IProgress<string> progress)
    {
        try
        {
            // Firmware upload goes through HidBridge, not UsbConnection; any exception is logged
            // and gives false.
            HidBridge.Connect();
            HidBridge.UploadFirmware(firmware, progress);
            return true;
        }
        catch (Exception e)
        {
            Log2.LogLine("FpgaFwStatus - Cannot read firmware! " + e.Message);
        }
        return false;
    }

    public override uint GetVersion()
    {
        // Without a connection the version and serial number read as 0 instead of touching the
        // device.
        if (!UsbConnection.IsConnected)
        {
            return 0U;
        }
        return UsbConnection.ReadRegister(0x10);
    }

    public override uint GetSerialNumber()
    {
        if (!UsbConnection.IsConnected)
        {
            return 0U;
        }
        return UsbConnection.ReadRegister(0x1D);
    }

    public override bool CanAcquire(AcqSettings settings)
    {
        // Only 192000 is refused here, while IsValidSettings accepts only 48000, so 96000 can be
        // acquired but is not reported as valid.
        return settings.SampleRate != 192000;
    }

    public override bool IsValidSettings(AcqSettings settings)
    {
        return settings.SampleRate == 48000;
    }

    public override DeviceState GetStatusCode()
    {
        try
        {
            // Bit 0x10 of register 0x1E means active; a failed read also gives Inactive.
            return (UsbConnection.ReadRegister(0x1E) & 0x10U) > 0U ? DeviceState.Active : DeviceState.Inactive;
        }
        catch (Exception)
        {
        }
        return DeviceState.Inactive;
    }
}

internal class CounterSet
{
    public int TotalFrames;
    public int DroppedFrames;
    public int RetryCount;
}
