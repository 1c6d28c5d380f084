// STAND-IN for FTDI's managed D2XX wrapper (FTD2XX_NET.dll), which no registry here serves and
// which needs FTDI's Windows driver. It has only the members that vmBoot's ftdi.cs calls, in the
// wrapper's signatures, so that the real FTD2XX_NET.dll can take its place on Windows. Behind it
// is one device, the stand-in unit of Unit.cs, powered up anew by each OpenByIndex.
using System;
using System.Collections.Generic;

namespace FTD2XX_NET
{
    public class FTDI
    {
        public enum FT_STATUS
        {
            FT_OK,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED
        }

        public class FT_PURGE
        {
            public const byte FT_PURGE_RX = 0x01;
            public const byte FT_PURGE_TX = 0x02;
        }

        private Unit unit = null;                       // the device, while open
        private readonly List<byte> rx = new List<byte>();  // receive queue

        public FT_STATUS OpenByIndex(UInt32 index)
        {
            if (index != 0) return FT_STATUS.FT_DEVICE_NOT_FOUND;
            unit = new Unit();
            rx.Clear();
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Close()
        {
            if (unit == null) return FT_STATUS.FT_DEVICE_NOT_OPENED;
            unit = null;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Purge(UInt32 purgemask)
        {
            if (unit == null) return FT_STATUS.FT_DEVICE_NOT_OPENED;
            if ((purgemask & FT_PURGE.FT_PURGE_RX) != 0) rx.Clear();
            return FT_STATUS.FT_OK;         // nothing waits to be sent: each write goes at once
        }

        /// <summary>
        /// Each write is one message to the unit, whose reply joins the receive queue.
        /// </summary>
        public FT_STATUS Write(byte[] dataBuffer, Int32 numBytesToWrite, ref UInt32 numBytesWritten)
        {
            numBytesWritten = 0;
            if (unit == null) return FT_STATUS.FT_DEVICE_NOT_OPENED;
            var msg = new byte[numBytesToWrite];
            Array.Copy(dataBuffer, msg, numBytesToWrite);
            rx.AddRange(unit.Answer(msg));
            numBytesWritten = (UInt32)numBytesToWrite;
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// Reads at most what is queued; the caller asks how much that is first.
        /// </summary>
        public FT_STATUS Read(byte[] dataBuffer, UInt32 numBytesToRead, ref UInt32 numBytesRead)
        {
            numBytesRead = 0;
            if (unit == null) return FT_STATUS.FT_DEVICE_NOT_OPENED;
            int n = Math.Min((int)numBytesToRead, rx.Count);
            rx.CopyTo(0, dataBuffer, 0, n);
            rx.RemoveRange(0, n);
            numBytesRead = (UInt32)n;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetRxBytesAvailable(ref UInt32 RxQueue)
        {
            RxQueue = 0;
            if (unit == null) return FT_STATUS.FT_DEVICE_NOT_OPENED;
            RxQueue = (UInt32)rx.Count;
            return FT_STATUS.FT_OK;
        }
    }
}
