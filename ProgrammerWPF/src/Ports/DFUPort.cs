/*
 * Provides a USB port that moves data in fixed 64-byte packets. Writes are padded so that every
 * transfer is a whole number of packets. Reads pull whole packets into a ring buffer and hand out
 * only the requested bytes. Each write clears the ring buffer first, so a read returns only data
 * that arrived after the latest write.
 */
using LibUsbDotNet.Info;
using CubeProgrammer.Core;
using System.Runtime.CompilerServices;

namespace ProgrammerWPF.Ports
{
    public class DFUPort : USBPort
    {
        /// <summary>
        /// Transfer unit for both directions. Write pads the data up to a multiple of this size,
        /// and Read fetches exactly this many bytes per packet.
        /// </summary>
        public const int PackSize = 64;
        public const int DFU_VID = 0xFFFF;
        public const int DFU_PID_PT100 = 0x413;
        public const int DFU_PID_PT063 = 0x448;
        /// <summary>
        /// Holds received bytes that a Read has not yet returned. Capacity is 1024 bytes, set in
        /// the constructor.
        /// </summary>
        protected RingBufferManager RingBuffer;

        public DFUPort(LocationId locationId) :
            base(locationId)
        {
            RingBuffer = new RingBufferManager(1024);
        }

        public override void ClearReadBuffer()
        {
            RingBuffer.Reset();
        }

        public override bool Write(byte[] buffer, int offset, int count)
        {
            // Discards leftover bytes from an earlier reply so the next Read starts with data that
            // arrived after this write.
            RingBuffer.Reset();
            if (count % PackSize == 0)
            {
                return base.Write(buffer, offset, count);
            }
            else
            {
                var lastPacket = new byte[PackSize];
                // Example: with a count of 100 this is 64, so one full packet is sent directly and
                // 36 bytes go into the padded last packet.
                int fullPacketBytes = count - (count % PackSize);
                if (base.Write(buffer, offset, fullPacketBytes))
                {
                    // Fills the whole pad packet with the final data byte. The copy below then
                    // overwrites the front with the real tail. With a count of 100, bytes 36 to 63
                    // end up equal to the data's last byte.
                    for(int i = 0; i < PackSize; i++)
                    {
                        lastPacket[i] = buffer[offset + count - 1];
                    }
                    Array.Copy(buffer, offset + fullPacketBytes, lastPacket, 0, count % PackSize);
                    return base.Write(lastPacket, 0, PackSize);
                }
            }
            return false;
        }

        public override bool Read(byte[] buffer, int offset, int count)
        {
            // Reads whole packets until enough bytes are buffered. Surplus bytes stay in the ring
            // buffer for the next Read unless a Write resets it first.
            while(RingBuffer.Used < count)
            {
                var packet = new byte[PackSize];
                if (!base.Read(packet, 0, PackSize)) {
                    return false;
                }
                RingBuffer.Write(packet, 0, packet.Length, false);
            }

            RingBuffer.Read(buffer, offset, count);

            return true;
        }
    }
}
