/*
 * Checks whether a firmware image matches the format expected for a device group. Some groups need
 * a fixed byte prefix at offset zero; others need an ASCII model marker found anywhere in the
 * image. IsValrarixPrinterFirmware chooses the signature for each group and passes it to one of
 * the two private byte matchers.
 */
using SC2;
using System.Text;

namespace TelriRio
{
    /// <summary>
    /// Firmware image type validation for Smart30/50/51/52/62/81/81+/81H printers.
    /// Keep this type in root so tests and command routers can share the same policy.
    /// </summary>
    public static class FirmwareImagePolicy
    {
        private static readonly byte[] ValrarixSfipSignature = Encoding.ASCII.GetBytes("@IDPSFIP");
        private static readonly byte[] Smart50PrinterSignature = { 0x74, 0x00, 0x00, 0xEA };
        private static readonly byte[] Smart51PrinterMarker = Encoding.ASCII.GetBytes(
            "MDL:SMART-51 Printer; COMMAND SET:PCL,SML; ACTIVE COMMAND SET:PCL;");
        private static readonly byte[] Smart51Printer600Marker = Encoding.ASCII.GetBytes(
            "MDL:SMART-51 Printer(600DPI); COMMAND SET:PCL,SML; ACTIVE COMMAND SET:PCL;");
        private static readonly byte[] Smart81PrinterMarker = Encoding.ASCII.GetBytes(
            "MDL:SMART-81 Printer; COMMAND SET:PCL,SML; ACTIVE COMMAND SET:PCL; CID:VALRARIXSmart81;");

        public static bool IsValrarixPrinterFirmware(byte[] image, CSC2.SMART_DEVGROUP deviceGroup)
        {
            // A null or empty image fails before any group is checked.
            if (image == null || image.Length == 0)
                return false;

            // Groups share signatures. 30 and 50 use the byte prefix, and 31 and 51 accept either
            // the standard or the 600 DPI marker. 32, 52, 62 and 81PLUS need the SFIP header at
            // the start, and 81 and 81H search for the Smart81 marker. Any other group returns
            // false.
            switch (deviceGroup)
            {
                case CSC2.SMART_DEVGROUP.GROUP_SMART30:
                case CSC2.SMART_DEVGROUP.GROUP_SMART50:
                    return StartsWith(image, Smart50PrinterSignature);
                case CSC2.SMART_DEVGROUP.GROUP_SMART31:
                case CSC2.SMART_DEVGROUP.GROUP_SMART51:
                    return Contains(image, Smart51PrinterMarker)
                        || Contains(image, Smart51Printer600Marker);
                case CSC2.SMART_DEVGROUP.GROUP_SMART32:
                case CSC2.SMART_DEVGROUP.GROUP_SMART52:
                case CSC2.SMART_DEVGROUP.GROUP_SMART62:
                case CSC2.SMART_DEVGROUP.GROUP_SMART81PLUS:
                    return StartsWith(image, ValrarixSfipSignature);
                case CSC2.SMART_DEVGROUP.GROUP_SMART81:
                case CSC2.SMART_DEVGROUP.GROUP_SMART81H:
                    return Contains(image, Smart81PrinterMarker);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Compares leading bytes one by one; an image shorter than the prefix fails at once
        /// instead of indexing past its end.
        /// </summary>
        private static bool StartsWith(byte[] image, byte[] prefix)
        {
            if (image.Length < prefix.Length)
                return false;

            for (int i = 0; i < prefix.Length; i++)
            {
                if (image[i] != prefix[i])
                    return false;
            }

            return true;
        }

        private static bool Contains(byte[] image, byte[] marker)
        {
            if (image.Length < marker.Length)
                return false;

            // The last offset where the whole marker still fits: for a 100-byte image and an
            // 8-byte marker it is 92, so offsets 0 through 92 are tried.
            int lastStart = image.Length - marker.Length;
            for (int start = 0; start <= lastStart; start++)
            {
                bool found = true;
                for (int i = 0; i < marker.Length; i++)
                {
                    if (image[start + i] != marker[i])
                    {
                        found = false;
                        break;
                    }
                }

                if (found)
                    return true;
            }

            return false;
        }
    }
}
