// Stand-in for the PCSC (pcsc-sharp) package, which no registry serves here. It holds only what
// SmartCardHelper calls and does the real work through pcsc-lite (libpcsclite.so.1 and pcscd):
// it has no readers or cards of its own. On 64-bit Linux, pcsc-lite's DWORD, LONG and handles are
// 8 bytes, so they are passed as IntPtr.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace PCSC
{
    public enum SCardScope { System = 2 }

    public enum SCardShareMode { Shared = 2 }

    public enum SCardProtocol { Any = 3 }

    public enum SCardAttribute { AtrString = 0x90303 }

    public enum SCardReaderDisposition { Leave = 0 }

    /// <summary>
    /// Only the two codes the stub tests are named here, unlike pcsc-sharp's SCardError, which
    /// names every PC/SC result; any other code comes back as an unnamed enum value.
    /// </summary>
    public enum SCardError : uint
    {
        Success = 0,
        NoReadersAvailable = 0x8010002E
    }

    internal static class Native
    {
        const string Lib = "libpcsclite.so.1";

        [DllImport(Lib)] public static extern IntPtr SCardEstablishContext(IntPtr scope, IntPtr r1, IntPtr r2, out IntPtr context);
        [DllImport(Lib)] public static extern IntPtr SCardReleaseContext(IntPtr context);
        [DllImport(Lib)] public static extern IntPtr SCardListReaders(IntPtr context, IntPtr groups, byte[] readers, ref IntPtr length);
        [DllImport(Lib)] public static extern IntPtr SCardConnect(IntPtr context, string reader, IntPtr shareMode, IntPtr protocols, out IntPtr card, out IntPtr activeProtocol);
        [DllImport(Lib)] public static extern IntPtr SCardDisconnect(IntPtr card, IntPtr disposition);
        [DllImport(Lib)] public static extern IntPtr SCardGetAttrib(IntPtr card, IntPtr attribute, byte[] value, ref IntPtr length);
        [DllImport(Lib)] public static extern IntPtr SCardStatus(IntPtr card, byte[] readerName, ref IntPtr readerLength, out IntPtr state, out IntPtr protocol, byte[] atr, ref IntPtr atrLength);

        public static SCardError Error(IntPtr rv)
        {
            return (SCardError)(uint)rv.ToInt64();
        }
    }

    public class ContextFactory
    {
        public static readonly ContextFactory Instance = new ContextFactory();

        public SCardContext Establish(SCardScope scope)
        {
            IntPtr handle;
            SCardError rv = Native.Error(Native.SCardEstablishContext((IntPtr)(int)scope, IntPtr.Zero, IntPtr.Zero, out handle));
            // Failure throws InvalidOperationException here, whereas pcsc-sharp throws its own
            // PCSCException types.
            if (rv != SCardError.Success)
                throw new InvalidOperationException("SCardEstablishContext: 0x" + ((uint)rv).ToString("X8"));
            return new SCardContext(handle);
        }
    }

    public class SCardContext : IDisposable
    {
        internal IntPtr Handle { get; private set; }

        internal SCardContext(IntPtr handle)
        {
            Handle = handle;
        }

        public string[] GetReaders()
        {
            IntPtr length = IntPtr.Zero;
            SCardError rv = Native.Error(Native.SCardListReaders(Handle, IntPtr.Zero, null, ref length));
            if (rv == SCardError.NoReadersAvailable)
                return new string[0];
            byte[] buffer = new byte[length.ToInt64()];
            if (rv == SCardError.Success)
                rv = Native.Error(Native.SCardListReaders(Handle, IntPtr.Zero, buffer, ref length));
            if (rv == SCardError.NoReadersAvailable)
                return new string[0];
            if (rv != SCardError.Success)
                throw new InvalidOperationException("SCardListReaders: 0x" + ((uint)rv).ToString("X8"));
            // A multi-string: names separated by NUL, ended by an empty one.
            return Encoding.UTF8.GetString(buffer).Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public void Dispose()
        {
            if (Handle != IntPtr.Zero)
                Native.SCardReleaseContext(Handle);
            Handle = IntPtr.Zero;
        }
    }

    public class SCardReader : IDisposable
    {
        private readonly SCardContext _context;
        private IntPtr _card = IntPtr.Zero;

        public SCardReader(SCardContext context)
        {
            _context = context;
        }

        public SCardError Connect(string readerName, SCardShareMode mode, SCardProtocol protocol)
        {
            IntPtr activeProtocol;
            return Native.Error(Native.SCardConnect(_context.Handle, readerName, (IntPtr)(int)mode, (IntPtr)(int)protocol, out _card, out activeProtocol));
        }

        public SCardError GetAttrib(SCardAttribute attribute, out byte[] value)
        {
            value = null;
            IntPtr length = IntPtr.Zero;
            SCardError rv = Native.Error(Native.SCardGetAttrib(_card, (IntPtr)(int)attribute, null, ref length));
            if (rv == SCardError.Success)
            {
                byte[] buffer = new byte[length.ToInt64()];
                rv = Native.Error(Native.SCardGetAttrib(_card, (IntPtr)(int)attribute, buffer, ref length));
                if (rv == SCardError.Success)
                    value = Trim(buffer, length);
                return rv;
            }
            // The SCardStatus fallback below belongs to this stub only: pcsc-sharp's GetAttrib
            // returns the driver's error for an unanswered attribute without a second try.
            if (attribute != SCardAttribute.AtrString)
                return rv;

            // Some reader drivers (vpcd among them) do not answer the ATR attribute; SCardStatus
            // returns the same ATR.
            byte[] atr = new byte[33];
            IntPtr atrLength = (IntPtr)atr.Length, nameLength = IntPtr.Zero, state, protocol;
            rv = Native.Error(Native.SCardStatus(_card, null, ref nameLength, out state, out protocol, atr, ref atrLength));
            if (rv == SCardError.Success)
                value = Trim(atr, atrLength);
            return rv;
        }

        private static byte[] Trim(byte[] buffer, IntPtr length)
        {
            byte[] result = new byte[length.ToInt64()];
            Array.Copy(buffer, result, result.Length);
            return result;
        }

        public SCardError Disconnect(SCardReaderDisposition disposition)
        {
            SCardError rv = Native.Error(Native.SCardDisconnect(_card, (IntPtr)(int)disposition));
            _card = IntPtr.Zero;
            return rv;
        }

        public void Dispose()
        {
            if (_card != IntPtr.Zero)
                Disconnect(SCardReaderDisposition.Leave);
        }
    }
}
