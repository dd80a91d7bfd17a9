// Stand-in for the printer maker's device SDK (namespace SC2.SmartPrinterLib) and for the printer
// behind it. Not the maker's code: written from the callers in src/ (SC2CoreService.CardsChipsStatus.cs
// UpdateFirmware). The layouts below are this stand-in's own: little-endian words after a 4-byte tag.
using System;
using System.Text;

namespace SC2.SmartPrinterLib
{
    public static class FirmwareHeader
    {
        /// <summary>8 bytes: tag "FWIO", image size.</summary>
        public class SMART_IO_CTL_HEADER
        {
            private readonly byte[] header = new byte[8];

            public void MakeHeader(uint fileSize)
            {
                Encoding.ASCII.GetBytes("FWIO").CopyTo(header, 0);
                BitConverter.GetBytes(fileSize).CopyTo(header, 4);
            }

            public byte[] GetHeader() => (byte[])header.Clone();
        }

        /// <summary>20 bytes: tag, image size, firmware type, total size, CRC32 of the image.</summary>
        public class SMART51_IO_CTL_HEADER
        {
            protected readonly byte[] header = new byte[20];
            protected virtual string Tag => "FW51";

            public void MakeHeader(uint fileSize, int fwtype)
            {
                Encoding.ASCII.GetBytes(Tag).CopyTo(header, 0);
                BitConverter.GetBytes(fileSize).CopyTo(header, 4);
                BitConverter.GetBytes(fwtype).CopyTo(header, 8);
            }

            public void MakeCRC32(byte[] data, int totalSize)
            {
                BitConverter.GetBytes(totalSize).CopyTo(header, 12);
                BitConverter.GetBytes(Crc32(data)).CopyTo(header, 16);
            }

            public byte[] GetHeader() => (byte[])header.Clone();
        }

        public class SMART81_IO_CTL_HEADER : SMART51_IO_CTL_HEADER
        {
            protected override string Tag => "FW81";
        }

        /// <summary>Plain reflected CRC-32 (polynomial 0xEDB88320), bit by bit.</summary>
        private static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data ?? Array.Empty<byte>())
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return ~crc;
        }
    }
}
