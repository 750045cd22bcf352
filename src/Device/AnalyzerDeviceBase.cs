/*
 * Abstract base for analyzer hardware drivers. Subclasses must supply opening, closing, range
 * selection, configuration and sample rate. Every virtual member has a harmless default: no-op
 * actions, zero readings, unit correction factors, and false from the capability checks. A
 * subclass therefore overrides only what its hardware supports. The base also holds per-channel
 * bin arrays, which subclasses fill, and a pair of user levels that SetLevels stores and
 * UserLevels reads back.
 */
using System;
using System.Linq;
using System.Threading;

abstract class AnalyzerDeviceBase
{
    /// <summary>
    /// Written only by SetLevels and read only through UserLevels, which returns them as a pair in
    /// this order.
    /// </summary>
    private double firstLevel;
    private double secondLevel;

    public readonly int[] OutputIndices;
    public readonly int[] InputIndices;

    private double inputRange;
    private bool isEnabled;

    public abstract bool Open();
    public abstract void Close();
    public abstract bool IsOpen { get; }
    public abstract void SetInputRange(int range);
    public abstract void SelectOutputRange(double level, out int gain);
    public abstract int GetOutputRange();
    public abstract void Configure(Command command, int value);
    public abstract void SetSampleRate(int sampleRate);

    protected double InputRange
    {
        get { return inputRange; }
        set { inputRange = value; }
    }

    /// <summary>
    /// Start as empty arrays rather than null, so LeftBins, RightBins and AllBins can be read
    /// before a subclass assigns real data.
    /// </summary>
    protected int[] leftBins = new int[0];
    protected int[] rightBins = new int[0];

    private DateTime createdAt = DateTime.Now;

    public int[] RightBins
    {
        get { return rightBins; }
    }

    public int[] LeftBins
    {
        get { return leftBins; }
    }

    /// <summary>
    /// Builds a fresh array on each read, with the right channel first and then the left. For
    /// example, right {1,2} and left {3} give {1,2,3}. Writing into the result does not change
    /// either field.
    /// </summary>
    public int[] AllBins
    {
        get { return rightBins.Concat(leftBins).ToArray(); }
    }

    public virtual double GetClipLevel()
    {
        return 0;
    }

    public virtual void Reset()
    {
    }

    public virtual void SetLevels(double first, double second)
    {
        firstLevel = first;
        secondLevel = second;
    }

    /// <summary>
    /// Returns a new two-element array {first, second} on each read, so editing it leaves the
    /// stored levels untouched.
    /// </summary>
    public double[] UserLevels
    {
        get { return new double[] { firstLevel, secondLevel }; }
    }

    public virtual void Start()
    {
    }

    public virtual bool IsEnabled
    {
        get { return isEnabled; }
        set { isEnabled = value; }
    }

    /// <summary>
    /// Takes no instance data and defers to the static Acquisition check, so the default answer is
    /// the same for every device.
    /// </summary>
    public virtual bool IsAcquiring()
    {
        return Acquisition.IsAcquiring();
    }

    public virtual void Play(RalleTra.AcqSettings settings, CancellationToken token, PlaybackData playback)
    {
    }

    /// <summary>
    /// The default returns null, so callers must handle a null result from any device that does not
    /// override it.
    /// </summary>
    public virtual AcquisitionResult AcquireTriggered(IProgress<double> progress, RalleTra.AcqSettings settings, double level, Acquisition.TriggerCallback trigger, Acquisition.CompletionCallback completion, CancellationToken token)
    {
        return null;
    }

    public virtual void StreamAux(RalleTra.AcqSettings settings, CancellationToken token)
    {
    }

    public virtual void Stop()
    {
    }

    public virtual double GetSupplyVoltage()
    {
        return 0;
    }

    public virtual double GetCurrent()
    {
        return 0;
    }

    public virtual double GetPower()
    {
        return 0;
    }

    public virtual double GetFrequency()
    {
        return 0;
    }

    /// <summary>
    /// The default returns a zero-filled 1024-byte buffer rather than null.
    /// </summary>
    public virtual byte[] ReadLog()
    {
        return new byte[1024];
    }

    public virtual byte[] ReadFlashPage(uint page)
    {
        return null;
    }

    public virtual void WriteFlashPage(uint page, byte[] data)
    {
    }

    public virtual void Flush()
    {
    }

    public virtual bool IsReady()
    {
        return true;
    }

    /// <summary>
    /// The default reports success without touching the image or the progress reporter.
    /// </summary>
    public virtual bool Upload(byte[] image, IProgress<string> progress)
    {
        return true;
    }

    public virtual uint GetVersion()
    {
        return 0;
    }

    public virtual uint GetSerialNumber()
    {
        return 0;
    }

    /// <summary>
    /// CanAcquire and IsValidSettings both return false by default, so a device rejects all
    /// settings unless it overrides them.
    /// </summary>
    public virtual bool CanAcquire(RalleTra.AcqSettings settings)
    {
        return false;
    }

    public virtual bool IsValidSettings(RalleTra.AcqSettings settings)
    {
        return false;
    }

    /// <summary>
    /// Both channels get a factor of 1 for any range, which leaves a value unchanged when
    /// multiplied. GetInputCorrection and GetScale follow the same pattern.
    /// </summary>
    public virtual void GetOutputCorrection(int range, out double left, out double right)
    {
        left = 1;
        right = 1;
    }

    public virtual void GetInputCorrection(int range, out double left, out double right)
    {
        left = 1;
        right = 1;
    }

    public virtual double GetScale(int range)
    {
        return 1;
    }

    /// <summary>
    /// Returns the zero value of DeviceState.
    /// </summary>
    public virtual DeviceState GetStatusCode()
    {
        return default(DeviceState);
    }
}
