// Stand-in for the LibUsbDotNet library (which no registry here serves), written from this project's
// callers only (src/Device/UsbConnection.cs, UsbConnection). It holds just the
// members that UsbConnection calls. There is no USB bus behind it: OpenUsbDevice finds only the
// emulated audio analyzer (AnalyzerEmulator.cs, VID 0x16C0 / PID 0x4E37), and every endpoint transfer
// is handed to that device.

using System;
using LibUsbDotNet.Main;

namespace LibUsbDotNet.Main
{
    /// <summary>
    /// Result of a USB call.
    /// </summary>
    public enum ErrorCode
    {
        None = 0,
        IoTimedOut,
        IoCancelled
    }

    /// <summary>
    /// OUT endpoints (host to device).
    /// </summary>
    public enum WriteEndpointID : byte
    {
        Ep01 = 0x01,
        Ep02 = 0x02,
        Ep03 = 0x03
    }

    /// <summary>
    /// IN endpoints (device to host).
    /// </summary>
    public enum ReadEndpointID : byte
    {
        Ep01 = 0x81,
        Ep02 = 0x82,
        Ep03 = 0x83
    }

    /// <summary>
    /// Selects a device by vendor and product id.
    /// </summary>
    public class UsbDeviceFinder
    {
        public UsbDeviceFinder(int vid, int pid)
        {
            Vid = vid;
            Pid = pid;
        }

        public int Vid { get; private set; }

        public int Pid { get; private set; }
    }
}

namespace LibUsbDotNet
{
    /// <summary>
    /// A whole USB device (configuration and interface selection).
    /// </summary>
    public interface IUsbDevice
    {
        bool SetConfiguration(byte config);

        bool ClaimInterface(int interfaceID);
    }

    /// <summary>
    /// An opened USB device.
    /// </summary>
    public class UsbDevice : IUsbDevice
    {
        private readonly AnalyzerEmulator device;
        private bool isOpen;

        private UsbDevice(AnalyzerEmulator device)
        {
            this.device = device;
            isOpen = true;
        }

        /// <summary>
        /// Opens the first device that matches the finder; null when none is attached.
        /// </summary>
        public static UsbDevice OpenUsbDevice(UsbDeviceFinder finder)
        {
            if (finder == null || finder.Vid != AnalyzerEmulator.VendorId || finder.Pid != AnalyzerEmulator.ProductId)
            {
                return null;
            }
            return new UsbDevice(AnalyzerEmulator.Instance);
        }

        /// <summary>
        /// Frees the library's resources.
        /// </summary>
        public static void Exit()
        {
        }

        public bool IsOpen
        {
            get { return isOpen; }
        }

        public bool Close()
        {
            // Close here only clears the flag; the library's Close also releases the device
            // handle.
            isOpen = false;
            return true;
        }

        public bool SetConfiguration(byte config)
        {
            // Only configuration 1 is accepted, without asking a device, unlike the library, which
            // sends the request to the device.
            return config == 1;
        }

        public bool ClaimInterface(int interfaceID)
        {
            return interfaceID == 0;
        }

        public UsbEndpointWriter OpenEndpointWriter(WriteEndpointID writeEndpointID)
        {
            return new UsbEndpointWriter(device, (byte)writeEndpointID);
        }

        public UsbEndpointReader OpenEndpointReader(ReadEndpointID readEndpointID)
        {
            return new UsbEndpointReader(device, (byte)readEndpointID);
        }
    }

    /// <summary>
    /// A transfer submitted to an endpoint; Wait blocks until it is done or its timeout has passed.
    /// </summary>
    public class UsbTransfer
    {
        internal readonly AnalyzerEmulator Device;
        internal readonly byte Endpoint;
        internal readonly byte[] Buffer;
        internal readonly int Offset;
        internal readonly int Length;
        internal readonly int Timeout;
        internal int Transferred;
        internal bool IsDone;
        internal ErrorCode Result;

        internal UsbTransfer(AnalyzerEmulator device, byte endpoint, byte[] buffer, int offset, int length, int timeout)
        {
            Device = device;
            Endpoint = endpoint;
            Buffer = buffer;
            Offset = offset;
            Length = length;
            Timeout = timeout;
        }

        public ErrorCode Wait(out int transferredCount)
        {
            return Device.Wait(this, out transferredCount);
        }
    }

    /// <summary>
    /// An endpoint of the device; its transfers are handed to the device.
    /// </summary>
    public abstract class UsbEndpointBase : IDisposable
    {
        private readonly AnalyzerEmulator device;
        private readonly byte endpoint;

        internal UsbEndpointBase(AnalyzerEmulator device, byte endpoint)
        {
            this.device = device;
            this.endpoint = endpoint;
        }

        protected ErrorCode Transfer(byte[] buffer, int timeout, out int transferLength)
        {
            UsbTransfer transfer;
            SubmitAsyncTransfer(buffer, 0, buffer.Length, timeout, out transfer);
            return transfer.Wait(out transferLength);
        }

        public ErrorCode SubmitAsyncTransfer(byte[] buffer, int offset, int length, int timeout, out UsbTransfer transfer)
        {
            transfer = new UsbTransfer(device, endpoint, buffer, offset, length, timeout);
            device.Submit(transfer);
            // Always None here; the library returns the error code when a submit fails.
            return ErrorCode.None;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Host to device endpoint.
    /// </summary>
    public class UsbEndpointWriter : UsbEndpointBase
    {
        internal UsbEndpointWriter(AnalyzerEmulator device, byte endpoint) : base(device, endpoint)
        {
        }

        public ErrorCode Write(byte[] buffer, int timeout, out int transferLength)
        {
            return Transfer(buffer, timeout, out transferLength);
        }
    }

    /// <summary>
    /// Device to host endpoint.
    /// </summary>
    public class UsbEndpointReader : UsbEndpointBase
    {
        internal UsbEndpointReader(AnalyzerEmulator device, byte endpoint) : base(device, endpoint)
        {
        }

        public ErrorCode Read(byte[] buffer, int timeout, out int transferLength)
        {
            return Transfer(buffer, timeout, out transferLength);
        }
    }
}
