using LibUsbDotNet; // Helper code for using LibUsb
using LibUsbDotNet.Main; // Helper code for using LibUsb
using System;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// Pairs a submitted LibUsb transfer with its receive buffer. Only the buffer constructor sets
/// data, so it stays null for transmit transfers.
/// </summary>
class AsyncTransfer
{
    private UsbTransfer m_transfer;
    public byte[] data;

    /// <summary>
    /// Construct from existing transfer
    /// </summary>
    /// <param name="transfer">USB Transfer</param>
    public AsyncTransfer(UsbTransfer transfer)
    {
        m_transfer = transfer;
    }

    /// <summary>
    /// Constructor from buffer
    /// </summary>
    /// <param name="transfer">USB Transfer</param>
    /// <param name="buffer">data buffer</param>
    public AsyncTransfer(UsbTransfer transfer, byte[] buffer) : this(transfer)
    {
        data = buffer;
    }

    /// <summary>
    /// Wait for transfer to be complete
    /// </summary>
    /// <returns>number of bytes transferred</returns>
    public int WaitForCompletion()
    {
        int length;
        m_transfer.Wait(out length);
        return length;
    }
}

/// <summary>
/// Implement device USB commands
/// </summary>
static class UsbConnection
{
    #region Static fields
    static UsbDevice m_device = null;
    static UsbEndpointWriter m_writerM2K = null;
    static UsbEndpointReader m_readerM2K = null;
    static UsbEndpointWriter m_writerSPI = null;
    static UsbEndpointReader m_readerSPI = null;
    static UsbEndpointWriter m_writerDAC = null;
    static UsbEndpointReader m_readerDAC = null;
    static UsbDeviceFinder m_usbFinder = null;
    #endregion

    #region Open or close device
    /// <summary>
    /// Open a USB device
    /// </summary>
    /// <param name="vid">USB vendor ID</param>
    /// <param name="pid">USB product ID</param>
    /// <returns>True if successful</returns>
    public static bool Connect(int vid, int pid)
    {
        Random r = new Random();

        // Only a failure to find, open or configure the device or one of its endpoints returns
        // false.
        try
        {
            // Find and open the usb device.
            m_usbFinder = new UsbDeviceFinder(vid, pid);

            m_device = UsbDevice.OpenUsbDevice(m_usbFinder);
            if (m_device == null) throw new CalibrationException("Device Not Found.");

            // If this is a "whole" usb device (libusb-win32, linux libusb-1.0)
            // it exposes an IUsbDevice interface. If not (WinUSB) the 
            // 'wholeUsbDevice' variable will be null indicating this is 
            // an interface of a device; it does not require or support 
            // configuration and interface selection.
            IUsbDevice wholeUsbDevice = m_device as IUsbDevice;
            if (wholeUsbDevice != null)
            {
                // Select config #1
                wholeUsbDevice.SetConfiguration(1);
                // Claim interface #0.
                wholeUsbDevice.ClaimInterface(0);
            }

            // Endpoint 1 carries the register commands, endpoint 2 the queued command transfers
            // and endpoint 3 the DAC stream.
            m_writerM2K = m_device.OpenEndpointWriter(WriteEndpointID.Ep01);
            m_readerM2K = m_device.OpenEndpointReader(ReadEndpointID.Ep01);

            m_writerSPI = m_device.OpenEndpointWriter(WriteEndpointID.Ep02);
            m_readerSPI = m_device.OpenEndpointReader(ReadEndpointID.Ep02);

            m_writerDAC = m_device.OpenEndpointWriter(WriteEndpointID.Ep03);

            m_readerDAC = m_device.OpenEndpointReader(ReadEndpointID.Ep03);

            int randVal = r.Next();  // 0 to 2 billion

            // Do sanity check on device
            try
            {
                // A write to register 0 followed by a read-back, done before any other register
                // traffic.
                WriteRegister(0, (uint)randVal);
                
                uint val = ReadRegister(0);

                if (val == randVal)
                {
                    Log2.LogLine("Instance Conflict Delection");
                    return true;
                }
            }
            catch (Exception)
            {
                // Earlier revs did not support the test write/read operations, so continue if this fails
            }

            // Success
            return true;
        }
        catch (Exception)
        {
        }
        return false;
    }

    /// <summary>
    /// Close the device
    /// </summary>
    /// <returns>True if successful</returns>
    public static bool Disconnect()
    {
        // m_device and the LibUsb state are released even when the device was never opened.
        try
        {
            // If the device is open and ready
            if (m_device != null && m_device.IsOpen)
            {
                m_writerM2K.Dispose();
                m_readerM2K.Dispose();
                m_writerSPI.Dispose();
                m_readerSPI.Dispose();
                m_writerDAC.Dispose();
                m_device.Close();
            }
            m_device = null;

            // Free usb resources
            UsbDevice.Exit();
            return true;
        }
        catch (Exception e)
        {
            Log2.LogLine("Attempt to instantiate multiple instances of the controls?" + e.Message);
        }
        return false;
    }

    /// <summary>
    /// Successfully open?
    /// </summary>
    public static bool IsConnected { get { return m_device == null ? false : m_device.IsOpen; } }

    #endregion

    #region Register read and write

    /// <summary>
    /// Read a 32-bit unsigned register
    /// </summary>
    /// <param name="register"></param>
    /// <returns>the read value</returns>
    public static uint ReadRegister(byte register)
    {
        // Registers 0-127 are writes and 0x80 plus the register is a read, matching the range
        // check in WriteRegister.
        uint val = 0;

        byte[] buf = new byte[4];

        // Bulk endpoint queries must be serialized
        lock (m_lockObject)
        {
            try
            {
                int transferLength;

                // Read commands are the register number plus 0x80
                UsbSendTransfer(ControlTransfer((byte)(0x80 + register), 0));

                // Initiate Bulk read from device
                m_readerM2K.Read(buf, ms_timeOutMs, out transferLength);
                // A zero-length response counts as a failed read and reports the register number.
                if (transferLength == 0) throw new CalibrationException(string.Format(Strings.Get(59752), register));

                // Response must be in big-endian order
                val += (uint)(buf[0] << 24);
                // Bytes 12 34 56 78 give 0x12345678. For buf[0] >= 0x80 the int shift is negative,
                // but the uint cast keeps the bit pattern in the default unchecked context.
                val += (uint)(buf[1] << 16);
                val += (uint)(buf[2] << 8);
                val += (uint)(buf[3] << 0);

                return val;
            }
            catch
            {
                // Do not do anything
                throw;
            }
        }
    }

    /// <summary>
    /// Write a 32-bit unsigned register
    /// </summary>
    /// <param name="register">Register number</param>
    /// <param name="val">Value to write</param>
    public static void WriteRegister(byte register, uint val)
    {
        // Write commands must be below 128, just check for programming errors
        if (register >= 128) throw new CalibrationException("Control register not valid ( > 127)");

        byte[] cmd = ControlTransfer(register, val);

        // Bulk transfers need to be serialized
        lock (m_lockObject)
        {
            // Initiate Bulk write to device
            UsbSendTransfer(cmd);
        }
    }

    /// <summary>
    /// Send a Bulk USB transfer to the device and wait for it to complete. Do not do this for streaming endpoints.
    /// </summary>
    /// <param name="cmd">Transfer buffer</param>
    private static void UsbSendTransfer(byte[] cmd)
    {
        int transferLength = cmd.Length;
        m_writerM2K.Write(cmd, ms_timeOutMs, out transferLength);
    }
    /// <summary>
    /// Builds the 5-byte register frame: byte 0 is the command, bytes 1-4 are the value from
    /// ArrayHelpers.ToBigEndianBytes. Array.Copy throws if that yields fewer than four bytes.
    /// </summary>
    private static byte[]  ControlTransfer(byte register, uint val)
    {
        byte[] valBuf = ArrayHelpers.ToBigEndianBytes(val);

        byte[] buf = new byte[5];

        // First byte is the register
        buf[0] = register;

        // Next four bytes are the value
        Array.Copy(valBuf, 0, buf, 1, 4);

        return buf;
    }

    /// <summary>
    /// Read-modify write an register - set bit(s)
    /// </summary>
    /// <param name="register">register to modify</param>
    /// <param name="val">bit(s) to set</param>
    public static void SetBits(byte register, uint val)
    {
        // The read and the write each take the lock separately. Callers sharing a register across
        // threads must serialize SetBits and ClearBits themselves.
        uint regVal = ReadRegister(register);
        regVal = regVal | val;
        WriteRegister(register, regVal);
    }

    /// <summary>
    /// Read-modify write an register - clear bit(s)
    /// </summary>
    /// <param name="register">register to modify</param>
    /// <param name="val">bit(s) to clear</param>
    public static void ClearBits(byte register, uint val)
    {
        uint regVal = ReadRegister(register);
        // Example: 0b1111 with val 0b0101 becomes 0b1010.
        regVal = regVal & ~val;
        WriteRegister(register, regVal);
    }

    #endregion

    #region Command endpoint transfers
    /// <summary>
    /// Read and throw away whatever the device still has pending
    /// </summary>
    public static void FlushReadBuffer()
    {
        // Receive buffer
        byte[] buf = new byte[1024];
        // Starts non-zero only so the loop runs once. Each 1 ms read that returns nothing ends the
        // flush.
        int transferBytes = 1024;
        while (transferBytes > 0)
        {
            m_readerSPI.Read(buf, 1, out transferBytes);
        }
    }

    /// <summary>
    /// Remove all pending sends or receives
    /// </summary>
    public static void ClearCommandQueues()
    {
        m_txPendingSpi.Clear();
        m_rxPendingSpi.Clear();
    }

    /// <summary>
    /// Send a buffer to the device.
    /// </summary>
    /// <param name="buff">buffer to be transferred</param>
    /// <param name="offset"></param>
    /// <param name="length">buffer length</param>
    public static void QueueWrite(byte[] buff, int offset, int length)
    {
        // A zero-length write queues nothing. Calling CompleteWrite for it would consume another
        // write's entry or throw on an empty queue.
        if (length == 0)
            return;
        // Create the send buffer
        byte[] sendBuffer = new byte[length];

        // Copy from the specified offset
        Array.Copy(buff, offset, sendBuffer, 0, length);

        // Start the Tx
        UsbTransfer transfer;
        // The copy lets the caller reuse buff while the asynchronous transfer is still in flight.
        m_writerSPI.SubmitAsyncTransfer(sendBuffer, 0, sendBuffer.Length, ms_timeOutAsync, out transfer);

        // Save the transfer for later use
        m_txPendingSpi.Add(new AsyncTransfer(transfer));
    }

    /// <summary>
    /// Send a buffer to the device.
    /// </summary>
    /// <param name="buff">buffer to be transferred</param>
    public static void QueueWrite(byte[] buff)
    {
        QueueWrite(buff, 0, buff.Length);
    }

    /// <summary>
    /// Wait for the previous Tx to complete
    /// </summary>
    /// <returns>the bytes written</returns>
    public static int CompleteWrite()
    {
        // Writes complete in submission order, oldest first.
        if (m_txPendingSpi.Count == 0) throw new CalibrationException(Strings.Get(59842));

        AsyncTransfer x = m_txPendingSpi[0];
        m_txPendingSpi.RemoveAt(0);

        // Block until finished
        return x.WaitForCompletion();
    }

    /// <summary>
    /// Add buffer to queue of pending receives.
    /// </summary>
    /// <param name="length">Buffer size</param>
    public static void QueueRead(int length)
    {
        // Create rx buffer
        byte[] buffer = new byte[length];

        // Submit async buffer request
        UsbTransfer transfer;
        m_readerSPI.SubmitAsyncTransfer(buffer, 0, buffer.Length, ms_timeOutAsync, out transfer);

        // Add to queue
        m_rxPendingSpi.Add(new AsyncTransfer(transfer, buffer));
    }

    /// <summary>
    /// Wait for next buffer receive to complete. Returns null if request timed out.
    /// </summary>
    /// <returns>Request buffer</returns>
    public static byte[] ReadQueuedData()
    {
        // Reads are taken in FIFO order. Each call needs a matching QueueRead, because an empty
        // list throws on this index.
        AsyncTransfer x = m_rxPendingSpi[0];

        // Remove from queue
        m_rxPendingSpi.RemoveAt(0);

        if (x.WaitForCompletion() == 0)
        {
            return null;
        }

        // The buffer keeps the length given to QueueRead even when fewer bytes arrived.
        return x.data;
    }
    #endregion

    #region Write DAC buffer to device
    /// <summary>
    /// Remove all pending sends or receives
    /// </summary>
    public static void ClearStreamQueues()
    {
        m_txPendingDac.Clear();
        m_rxPendingDac.Clear();
    }
    /// <summary>
    /// Send a buffer to the device.
    /// </summary>
    /// <param name="buff">buffer to be transferred</param>
    /// <param name="offset"></param>
    /// <param name="length">buffer length</param>
    public static void QueueStreamWrite(byte[] buff, int offset, int length)
    {
        // As with QueueWrite, a zero-length stream write adds no entry for CompleteStreamWrite.
        if (length == 0)
            return;
        // Create the gen buffer
        byte[] genBuffer = new byte[length];

        // Copy from the specified offset
        Array.Copy(buff, offset, genBuffer, 0, length);

        // Start the Tx
        UsbTransfer transfer;
        m_writerDAC.SubmitAsyncTransfer(genBuffer, 0, genBuffer.Length, ms_timeOutAsync, out transfer);

        // Save the transfer buffer for later use
        m_txPendingDac.Add(new AsyncTransfer(transfer));
    }

    /// <summary>
    /// Send a buffer to the device.
    /// </summary>
    /// <param name="buff">buffer to be transferred</param>
    public static void QueueStreamWrite(byte[] buff)
    {
        QueueStreamWrite(buff, 0, buff.Length);
    }

    /// <summary>
    /// Wait for the previous Tx to complete
    /// </summary>
    /// <returns>the bytes written</returns>
    public static int CompleteStreamWrite()
    {
        if (m_txPendingDac.Count == 0) throw new CalibrationException(Strings.Get(59875));

        AsyncTransfer x = m_txPendingDac[0];
        m_txPendingDac.RemoveAt(0);

        // Block until finished
        return x.WaitForCompletion();
    }
    #endregion

    #region Private variables
    private static object m_lockObject = new object();

    // Lists of pending transfers
    static List<AsyncTransfer> m_txPendingSpi = new List<AsyncTransfer>();
    static List<AsyncTransfer> m_rxPendingSpi = new List<AsyncTransfer>();
    static List<AsyncTransfer> m_txPendingDac = new List<AsyncTransfer>();
    static List<AsyncTransfer> m_rxPendingDac = new List<AsyncTransfer>();

    // Timeout values for USB commands
    static readonly int ms_timeOutMs = 1000;
    /// <summary>
    /// Both the blocking register transfers and the queued asynchronous transfers time out after
    /// one second.
    /// </summary>
    static readonly int ms_timeOutAsync = 1000;
    #endregion
}
