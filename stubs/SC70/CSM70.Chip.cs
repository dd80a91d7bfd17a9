// Stand-in for the printer maker's device SDK (namespace SC70) and for the card printer behind it:
// the chip part. The simulated card carries a 1K MIFARE Classic style chip (64 blocks of 16 bytes,
// key A/B in each sector trailer, all keys FF..FF) and a contact chip with one 256-byte file.
// A card must be inside the printer; any module of the open device reaches the reader. The
// contactless commands need no power-on first (the callers' encoding tests send none).
using System;
using System.Collections.Generic;

namespace SC70
{
    public partial class CSM70
    {
        private static readonly byte[] RfAtr =
            { 0x3B, 0x8F, 0x80, 0x01, 0x80, 0x4F, 0x0C, 0xA0, 0x00, 0x00, 0x03, 0x06, 0x03, 0x00, 0x01, 0x00, 0x00, 0x00, 0x00, 0x6A };
        private static readonly byte[] IcAtr = { 0x3B, 0x67, 0x00, 0x00, 0x43, 0x41, 0x52, 0x44, 0x53, 0x49, 0x4D };
        private static readonly byte[] Uid = { 0x5A, 0x70, 0x1C, 0x3E };

        private bool icPowered;
        private byte[][] blocks = NewMifare();
        private readonly Dictionary<byte, byte[]> rfKeys = new Dictionary<byte, byte[]>();
        private int authSector = -1;
        private byte[] icFile = new byte[256];

        /// <summary>A fresh card from the hopper: blank chips, transport keys.</summary>
        private void NewCard()
        {
            blocks = NewMifare();
            icFile = new byte[256];
            ChipsOff();
        }

        private void ChipsOff()
        {
            icPowered = false;
            authSector = -1;
        }

        private static byte[][] NewMifare()
        {
            var b = new byte[64][];
            for (int i = 0; i < 64; i++)
                b[i] = new byte[16];
            Array.Copy(Uid, b[0], 4);
            b[0][4] = (byte)(Uid[0] ^ Uid[1] ^ Uid[2] ^ Uid[3]);
            b[0][5] = 0x08; b[0][6] = 0x04; b[0][7] = 0x00;
            for (int t = 3; t < 64; t += 4)
                b[t] = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x07, 0x80, 0x69, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
            return b;
        }

        /// <summary>Checks the module and that a card is inside.</summary>
        private uint CheckCard(byte mod_id)
        {
            uint err = Check(mod_id);
            return err == OK && cardModule == 0 ? ERR_NO_CARD : err;
        }

        private static uint PutAtr(byte[] atr, byte[] buf, ref int len)
        {
            if (buf == null || buf.Length < atr.Length)
                return ERR_BAD_PARAM;
            atr.CopyTo(buf, 0);
            len = atr.Length;
            return OK;
        }

        // ---- contactless

        public uint RFPowerOn(byte mod_id, byte[] func_result_arr, ref int func_result_length)
        {
            uint err = CheckCard(mod_id);
            if (err == OK)
                err = PutAtr(RfAtr, func_result_arr, ref func_result_length);
            authSector = -1;
            return err;
        }

        public uint RFPowerOff(byte mod_id)
        {
            uint err = Check(mod_id);
            if (err == OK)
                authSector = -1;
            return err;
        }

        /// <summary>
        /// The reply always ends in a two-byte status word (90 00 on success). Two command sets:
        /// PC/SC pseudo-APDUs (class FF) and the reader's own commands (class FD), whose reply
        /// starts with a result byte (00 = done).
        /// </summary>
        public uint RFTransmit(byte mod_id, byte[] card_apdu, ref byte[] response)
        {
            uint err = CheckCard(mod_id);
            if (err != OK)
                return err;
            if (card_apdu == null)
                return ERR_BAD_PARAM;
            response = card_apdu.Length < 5 ? Sw(0x67, 0x00)
                : card_apdu[0] == 0xFF ? PcscCommand(card_apdu)
                : card_apdu[0] == 0xFD ? ReaderCommand(card_apdu)
                : Sw(0x6E, 0x00);
            return OK;
        }

        private byte[] PcscCommand(byte[] a)
        {
            byte ins = a[1], p2 = a[3], lc = a[4];
            switch (ins)
            {
                case 0xCA:      // get card serial number
                    return Reply(Uid, 0x90, 0x00);
                case 0x82:      // load key into reader slot P2
                    if (lc != 6 || a.Length < 11)
                        return Sw(0x67, 0x00);
                    rfKeys[p2] = a[5..11];
                    return Sw(0x90, 0x00);
                case 0x86:      // authenticate: 01 00 block keytype keyslot
                    if (lc != 5 || a.Length < 10 || a[7] >= 64)
                        return Sw(0x67, 0x00);
                    bool ok = Authenticate(a[7], a[8], RfKey(a[9]));
                    return ok ? Sw(0x90, 0x00) : Sw(0x63, 0x00);
                case 0xB0:      // read one block
                    if (p2 >= 64 || p2 / 4 != authSector)
                        return Sw(0x69, 0x82);
                    return Reply(blocks[p2], 0x90, 0x00);
                case 0xD6:      // write one block
                    if (lc != 16 || a.Length < 21)
                        return Sw(0x67, 0x00);
                    if (p2 >= 64 || p2 / 4 != authSector)
                        return Sw(0x69, 0x82);
                    if (p2 == 0)
                        return Sw(0x69, 0x86);
                    blocks[p2] = a[5..21];
                    return Sw(0x90, 0x00);
                default:
                    return Sw(0x6D, 0x00);
            }
        }

        /// <summary>Class FD: FD ins 00 00 lc data. Read/write authenticate with the loaded key as key A.</summary>
        private byte[] ReaderCommand(byte[] a)
        {
            byte ins = a[1], lc = a[4];
            if (a.Length < 5 + lc)
                return Sw(0x67, 0x00);
            byte blk = lc > 0 ? a[5] : (byte)0xFF;
            var key = RfKey(0xFD);
            switch (ins)
            {
                case 0x00:      // card serial number: result, 8 card info bytes, length type 01, serial
                    var csn = new byte[14];
                    csn[9] = 0x01;
                    Uid.CopyTo(csn, 10);
                    return Reply(csn, 0x90, 0x00);
                case 0x2F:      // load key
                    if (lc != 6)
                        return Sw(0x67, 0x00);
                    rfKeys[0xFD] = a[5..11];
                    return Reply(new byte[] { 0x00 }, 0x90, 0x00);
                case 0x35:      // read block
                    if (lc != 1 || blk >= 64 || !Authenticate(blk, 0x60, key))
                        return Reply(new byte[] { 0x01 }, 0x90, 0x00);
                    var data = new byte[17];
                    blocks[blk].CopyTo(data, 1);
                    return Reply(data, 0x90, 0x00);
                case 0x37:      // write block
                    if (lc != 17 || blk == 0 || blk >= 64 || !Authenticate(blk, 0x60, key))
                        return Reply(new byte[] { 0x01 }, 0x90, 0x00);
                    blocks[blk] = a[6..22];
                    return Reply(new byte[] { 0x00 }, 0x90, 0x00);
                default:
                    return Sw(0x6D, 0x00);
            }
        }

        /// <summary>Reader key slots hold the transport key FF..FF until a key is loaded.</summary>
        private byte[] RfKey(byte slot) =>
            rfKeys.TryGetValue(slot, out var key) ? key : new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };

        /// <summary>Key type 0x60 checks key A (trailer bytes 0-5), 0x61 key B (bytes 10-15).</summary>
        private bool Authenticate(byte block, byte keyType, byte[] key)
        {
            authSector = -1;
            if (key == null || block >= 64 || (keyType != 0x60 && keyType != 0x61))
                return false;
            var trailer = blocks[block / 4 * 4 + 3];
            int at = keyType == 0x60 ? 0 : 10;
            for (int i = 0; i < 6; i++)
                if (trailer[at + i] != key[i])
                    return false;
            authSector = block / 4;
            return true;
        }

        // ---- contact

        public uint ICPowerOn(byte mod_id, byte[] func_result_arr, ref int func_result_length)
        {
            uint err = CheckCard(mod_id);
            if (err == OK)
                err = PutAtr(IcAtr, func_result_arr, ref func_result_length);
            icPowered = err == OK;
            return err;
        }

        public uint ICPowerOff(byte mod_id)
        {
            uint err = Check(mod_id);
            if (err == OK)
                icPowered = false;
            return err;
        }

        /// <summary>The ATR of the powered contact chip, followed by 90 00.</summary>
        public uint ICGetATR(int channel, ref byte[] atr)
        {
            if (!opened)
                return ERR_NOT_OPENED;
            if (!icPowered)
                return ERR_NO_POWER;
            atr = Reply(IcAtr, 0x90, 0x00);
            return OK;
        }

        /// <summary>SELECT, READ BINARY and UPDATE BINARY on the 256-byte file; offset P1 P2.</summary>
        public uint ICTransmit(byte mod_id, byte[] card_apdu, int card_apduLen, ref byte[] response, ref int len)
        {
            uint err = CheckCard(mod_id);
            if (err != OK)
                return err;
            if (!icPowered)
                return ERR_NO_POWER;
            if (card_apdu == null || card_apduLen > card_apdu.Length)
                return ERR_BAD_PARAM;
            response = IcCommand(card_apdu[..card_apduLen]);
            len = response.Length;
            return OK;
        }

        private byte[] IcCommand(byte[] a)
        {
            if (a.Length < 4)
                return Sw(0x67, 0x00);
            int offset = (a[2] << 8) | a[3];
            int n = a.Length > 4 ? a[4] : 0;
            switch (a[1])
            {
                case 0xA4:
                    return Sw(0x90, 0x00);
                case 0xB0:
                    if (n == 0)
                        n = 256;
                    if (offset + n > icFile.Length)
                        return Sw(0x6B, 0x00);
                    return Reply(icFile[offset..(offset + n)], 0x90, 0x00);
                case 0xD6:
                    if (a.Length < 5 + n)
                        return Sw(0x67, 0x00);
                    if (offset + n > icFile.Length)
                        return Sw(0x6B, 0x00);
                    Array.Copy(a, 5, icFile, offset, n);
                    return Sw(0x90, 0x00);
                default:
                    return Sw(0x6D, 0x00);
            }
        }

        private static byte[] Sw(byte sw1, byte sw2) => new[] { sw1, sw2 };

        private static byte[] Reply(byte[] data, byte sw1, byte sw2)
        {
            var r = new byte[data.Length + 2];
            data.CopyTo(r, 0);
            r[^2] = sw1;
            r[^1] = sw2;
            return r;
        }
    }
}
