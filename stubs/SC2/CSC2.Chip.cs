// Stand-in for the printer maker's device SDK (namespace SC2) and for the printer behind it.
// Not the maker's code: written from the callers in src/. This file: the contact IC readers
// (dev 1 = the card's chip, dev 2 = a SAM that is always present), the contactless reader
// (a MIFARE 1K card with block memory, key load and auth) and the magnetic stripe encoder.
using System;

namespace SC2
{
    public partial class CSC2
    {
        private const uint E_NO_SMARTCARD = 0x8010000C;
        private static readonly byte[] SW_OK = { 0x90, 0x00 };
        private static readonly byte[] IcAtr = { 0x3B, 0x02, 0x14, 0x50 };
        // PC/SC ATR of a MIFARE Classic 1K card (standard 3B 8F 80 01 80 4F 0C A0 00 00 03 06 SS NN NN ...)
        private static readonly byte[] RfAtr =
            { 0x3B, 0x8F, 0x80, 0x01, 0x80, 0x4F, 0x0C, 0xA0, 0x00, 0x00, 0x03, 0x06, 0x03, 0x00, 0x01, 0x00, 0x00, 0x00, 0x00, 0x6A };
        /// <summary>
        /// Every card gets this same UID, and NewCard clears the card's memory but not the UID,
        /// whereas real contactless cards each carry their own serial number.
        /// </summary>
        private static readonly byte[] RfUid = { 0x5A, 0x1C, 0x7E, 0x21 };

        private sealed class Chips
        {
            public readonly bool[] IcPowered = new bool[3];
            public readonly byte[][] IcMemory = { null, new byte[256], new byte[256] };
            public bool RfPowered;
            public bool KeyLoaded;
            public int AuthSector = -1;
            public readonly byte[] RfBlocks = new byte[64 * 16];
            public readonly string[] MagBuffer = { "", "", "", "" };  // tracks 1, 2, 3, JIS
            public readonly string[] MagCard = { "", "", "", "" };
            public int[] MagSettings;
        }

        private static readonly Chips C = new Chips();

        /// <summary>The card left the printer: the next one comes blank from the hopper.</summary>
        private static void NewCard()
        {
            Array.Clear(C.RfBlocks, 0, C.RfBlocks.Length);
            Array.Clear(C.IcMemory[1], 0, C.IcMemory[1].Length);
            for (int i = 0; i < 4; i++) C.MagCard[i] = "";
            C.IcPowered[1] = false;
            C.RfPowered = false;
            C.AuthSector = -1;
        }

        private static byte[] Reply(byte[] data, byte[] sw)
        {
            var r = new byte[data.Length + sw.Length];
            data.CopyTo(r, 0);
            sw.CopyTo(r, data.Length);
            return r;
        }

        /// <summary>Copies src into the caller's buffer, growing it when it is too small.</summary>
        private static void Fill(ref byte[] buffer, byte[] src)
        {
            if (buffer == null || buffer.Length < src.Length) buffer = new byte[src.Length];
            Array.Clear(buffer, 0, buffer.Length);
            src.CopyTo(buffer, 0);
        }

        // ---- contact IC ----

        public uint ICInit() => Need();
        public uint ICHContact() => Need();
        public uint ICHDiscontact() => Need();

        public uint ICGetReaderCount(ref int readercount) { uint r = Need(); if (r == OK) readercount = 2; return r; }

        public uint ICGetReaderName(int index, ref string reader_name)
        {
            uint r = Need();
            if (r != OK) return r;
            if (index < 0 || index > 1) return E_INVALID;
            reader_name = index == 0 ? IcReaderName : SimReaderName;
            return OK;
        }

        public uint ICGetReaderName2(int port, ref string name) => ICGetReaderName(port - 1, ref name);

        public uint ICGetICReaderInfo(ref int bIsSAM, ref string reader_name)
        {
            uint r = Need();
            if (r == OK) { bIsSAM = 0; reader_name = IcReaderName; }
            return r;
        }

        public uint ICGetSIMReaderInfo(ref int bIsSAM, ref string reader_name)
        {
            uint r = Need();
            if (r == OK) { bIsSAM = 1; reader_name = SimReaderName; }
            return r;
        }

        public uint ICContact(int dev)
        {
            uint r = Need();
            if (r != OK) return r;
            if (dev != 1 && dev != 2) return E_INVALID;
            if (dev == 1 && P.Card == CardPos.None) return E_NO_SMARTCARD;
            C.IcPowered[dev] = true;
            return OK;
        }

        /// <summary>The ATR followed by 90 00; the caller leaves out the last two bytes.</summary>
        public uint ICGetATR(int dev, ref byte[] btATR)
        {
            uint r = Need();
            if (r != OK) return r;
            if (dev != 1 && dev != 2) return E_INVALID;
            if (!C.IcPowered[dev]) return E_NO_SMARTCARD;
            btATR = Reply(IcAtr, SW_OK);
            return OK;
        }

        public uint ICPowerOn(int dev, ref byte[] btATR)
        {
            uint r = ICContact(dev);
            if (r == OK) Fill(ref btATR, IcAtr);
            return r;
        }

        public uint ICPowerOff(int dev) => ICUninit(dev);

        public uint ICUninit(int dev)
        {
            if (dev == 1 || dev == 2) C.IcPowered[dev] = false;
            return OK;
        }

        /// <summary>READ BINARY (B0) and UPDATE BINARY (D6) work on a 256-byte memory per chip; every
        /// other command is answered 90 00. The reply includes the status word.</summary>
        public uint ICTransmit(int dev, byte[] cmd, int cmdLen, ref byte[] recv, ref int recvLen)
        {
            uint r = Need();
            if (r != OK) return r;
            if (dev != 1 && dev != 2 || cmd == null || cmdLen < 4 || cmdLen > cmd.Length) return E_INVALID;
            if (!C.IcPowered[dev]) return E_NO_SMARTCARD;
            byte[] mem = C.IcMemory[dev];
            int off = cmd[2] << 8 | cmd[3];
            byte[] reply;
            if (cmd[1] == 0xB0)
            {
                int le = cmdLen > 4 && cmd[4] != 0 ? cmd[4] : 256;
                reply = off + le > mem.Length ? new byte[] { 0x6B, 0x00 } : Reply(mem.AsSpan(off, le).ToArray(), SW_OK);
            }
            else if (cmd[1] == 0xD6 && cmdLen > 5 && cmdLen >= 5 + cmd[4])
            {
                if (off + cmd[4] > mem.Length) reply = new byte[] { 0x6B, 0x00 };
                else { Array.Copy(cmd, 5, mem, off, cmd[4]); reply = SW_OK; }
            }
            else
                reply = SW_OK;
            recv = reply;
            recvLen = reply.Length;
            return OK;
        }

        // ---- contactless ----

        public uint RFInit() => Need();
        public uint RFGetReaderCount(ref int cnt) { uint r = Need(); if (r == OK) cnt = 1; return r; }

        public uint RFPCSCGetReaderName(int index, ref string retName)
        {
            uint r = Need();
            if (r != OK) return r;
            if (index != 0) return E_INVALID;
            retName = RfReaderName;
            return OK;
        }

        public uint GetRFReaderName(int port, ref string name) { uint r = Need(); if (r == OK) name = RfReaderName; return r; }
        public uint RFControl(int SlotNo, int LedControl, int DelayTime) => Need();

        public uint RFConnect(int dev, int readerIndex, ref byte[] btATR)
            => readerIndex != 0 ? E_INVALID : RFPowerOn(dev, ref btATR);

        /// <summary>Needs the card at the RF position.</summary>
        public uint RFPowerOn(int dev, ref byte[] btATR)
        {
            uint r = Need();
            if (r != OK) return r;
            if (dev != 1 && dev != 2) return E_INVALID;
            if (P.Card != CardPos.RF) return E_NO_SMARTCARD;
            C.RfPowered = true;
            C.KeyLoaded = false;
            C.AuthSector = -1;
            Fill(ref btATR, RfAtr);
            return OK;
        }

        public uint RFPowerOff(int dev) => RFUninit(dev);

        public uint RFUninit(int dev)
        {
            C.RfPowered = false;
            return OK;
        }

        /// <summary>PC/SC pseudo-APDUs: FF CA (UID), FF 82 (load key), FF 86 (authenticate a block),
        /// FF B0 (read a 16-byte block of the authenticated sector), FF D6 (update it). The reply
        /// ends in the status word, which the caller strips.</summary>
        public uint RFTransmit(int dev, byte[] cmd, ref byte[] recv)
        {
            uint r = Need();
            if (r != OK) return r;
            if (cmd == null || cmd.Length < 4) return E_INVALID;
            if (!C.RfPowered || P.Card != CardPos.RF) return E_NO_SMARTCARD;
            byte[] reply = SW_OK;
            if (cmd[0] == 0xFF)
            {
                switch (cmd[1])
                {
                    case 0xCA:
                        reply = Reply(RfUid, SW_OK);
                        break;
                    case 0x82:
                        C.KeyLoaded = cmd.Length >= 11;
                        reply = C.KeyLoaded ? SW_OK : new byte[] { 0x67, 0x00 };
                        break;
                    case 0x86:
                        if (!C.KeyLoaded || cmd.Length < 10) { reply = new byte[] { 0x69, 0x82 }; break; }
                        // Any key loaded beforehand passes, because only the length of the
                        // load-key command is checked. Byte 7 picks the block, whose sector is the
                        // block divided by four (block 7 is sector 1). A real card refuses
                        // authentication with a key that does not match the sector.
                        C.AuthSector = cmd[7] / 4;
                        break;
                    case 0xB0:
                    case 0xD6:
                        int block = cmd[3];
                        if (block >= 64) { reply = new byte[] { 0x6A, 0x82 }; break; }
                        // All 64 blocks read and write as plain data here, block 0 and each
                        // sector's fourth (trailer) block included. On a real 1K card, block 0 is
                        // fixed by the maker and the trailer holds the keys and access bits, with
                        // key A never readable.
                        if (block / 4 != C.AuthSector) { reply = new byte[] { 0x69, 0x82 }; break; }
                        if (cmd[1] == 0xB0)
                        {
                            int le = cmd.Length > 4 && cmd[4] != 0 && cmd[4] <= 16 ? cmd[4] : 16;
                            reply = Reply(C.RfBlocks.AsSpan(block * 16, le).ToArray(), SW_OK);
                        }
                        else if (cmd.Length >= 5 + 16 && cmd[4] == 16)
                            Array.Copy(cmd, 5, C.RfBlocks, block * 16, 16);
                        else
                            reply = new byte[] { 0x67, 0x00 };
                        break;
                }
            }
            recv = reply;
            return OK;
        }

        // ---- magnetic stripe: buffers go to the card on a write action and back on a read action ----
        // Track numbers 1-3 and 4 (JIS); action masks use bit 0 for track 1 up to bit 3 for JIS.

        public uint MagConfig(int[] settings)
        {
            uint r = Need();
            if (r != OK) return r;
            if (settings == null || settings.Length != 17) return E_INVALID;
            C.MagSettings = (int[])settings.Clone();
            return OK;
        }

        public uint MagSetBuffer(byte Track, string Data)
        {
            uint r = Need();
            if (r != OK) return r;
            if (Track < 1 || Track > 4) return E_INVALID;
            C.MagBuffer[Track - 1] = Data ?? "";
            return OK;
        }

        public uint MagGetBuffer(byte Track, ref string readData, out int readDataLength)
        {
            readDataLength = -1;
            uint r = Need();
            if (r != OK) return r;
            if (Track < 1 || Track > 4) return E_INVALID;
            readData = C.MagBuffer[Track - 1];
            readDataLength = readData.Length;
            return OK;
        }

        public uint MagSetAllBuffer(bool use_track1, string track1, bool use_track2, string track2, bool use_track3, string track3, bool use_track_jis, string track_jis)
        {
            uint r = Need();
            if (r != OK) return r;
            bool[] on = { use_track1, use_track2, use_track3, use_track_jis };
            string[] data = { track1, track2, track3, track_jis };
            for (int i = 0; i < 4; i++)
                if (on[i]) C.MagBuffer[i] = data[i] ?? "";
            return OK;
        }

        public uint MagGetAllBuffer(bool isReadTrack1, ref string Track1, bool isReadTrack2, ref string Track2, bool isReadTrack3, ref string Track3, bool isReadTrackJIS, ref string TrackJIS, ref int[] readDataLength)
        {
            uint r = Need();
            if (r != OK) return r;
            if (readDataLength == null || readDataLength.Length < 4) readDataLength = new int[4];
            bool[] on = { isReadTrack1, isReadTrack2, isReadTrack3, isReadTrackJIS };
            string[] outs = new string[4];
            for (int i = 0; i < 4; i++)
            {
                outs[i] = on[i] ? C.MagBuffer[i] : "";
                readDataLength[i] = outs[i].Length;
            }
            Track1 = outs[0]; Track2 = outs[1]; Track3 = outs[2]; TrackJIS = outs[3];
            return OK;
        }

        private static uint MagCopy(byte mask, bool write)
        {
            uint r = Need();
            if (r != OK) return r;
            if (P.Card == CardPos.None) return E_NO_CARD;
            for (int i = 0; i < 4; i++)
            {
                if ((mask & (1 << i)) == 0) continue;
                if (write) C.MagCard[i] = C.MagBuffer[i];
                else C.MagBuffer[i] = C.MagCard[i];
            }
            return OK;
        }

        public uint MagWriteAction(byte track_no, bool force) => MagCopy(track_no, true);
        public uint MagWriteAction2(byte track_no, int force, int max_oper_density, int min_oper_density_hico, int max_oper_density_loco) => MagCopy(track_no, true);
        public uint MagReadAction(byte track_no) => MagCopy(track_no, false);
        public uint MagReadAction2(byte track_no, int opt) => MagCopy(track_no, false);
    }
}
