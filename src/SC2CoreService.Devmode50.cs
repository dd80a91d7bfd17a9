/*
 * Copies printer settings from a JSON object onto a SMART50_DEVMODE structure passed by reference.
 * The single method walks the top-level keys and sends each recognized section to its own nested
 * loop: standard devmode fields, the OEM block with its nested extra header, and a raw reserved
 * area. Keys it does not recognize are skipped at every level. Fields absent from the JSON keep
 * whatever value the caller's structure already held.
 */
using static SC2.SmartComm2;
using System.Text.Json.Nodes;

namespace TelriRio
{
    public abstract partial class SC2CoreService
    {
        /// <summary>
        /// Works as a partial update: dm is written in place, so the caller should fill it with
        /// defaults or current settings first. Given {"devmode":{"dmCopies":2}}, only dmCopies
        /// becomes 2 and every other field stays as it was. The method returns true whenever it
        /// finishes. A conversion failure surfaces as an exception from the JSON calls rather than
        /// as a false result.
        /// </summary>
        protected bool SetDevmode50(JsonObject json, ref SMART50_DEVMODE dm)
        {
            // JsonObject 반복문 돌리면서 직접 구조체에 꽂아주기
            foreach (var p in json)
            {
                // Top-level keys are matched exactly and case-sensitively, so "DevMode" would be
                // ignored. The order of the sections in the JSON does not matter, because each
                // section writes a separate part of dm.
                if (p.Key == "devmode")
                {
                    // AsObject needs the devmode value to be a JSON object, and an array or a
                    // number here throws. A JSON null gives a null node, so the call fails with a
                    // NullReferenceException.
                    foreach (var d0 in p.Value.AsObject())
                    {
                        // Each branch reads the value as the type of its target field. That is
                        // Int16 for most of the printer members, and int for dmFields and the
                        // display, ICM, media and panning members. A value GetValue cannot convert
                        // to that type throws and stops the whole method. Because dm is passed by
                        // ref, fields assigned before the failure stay changed in the caller's
                        // structure.
                        if (d0.Key == "dmDeviceName") dm.devmode.dmDeviceName = d0.Value.GetValue<string>();
                        else if (d0.Key == "dmSpecVersion") dm.devmode.dmSpecVersion = d0.Value.GetValue<Int16>();
                        else if (d0.Key == "dmDriverVersion") dm.devmode.dmDriverVersion = d0.Value.GetValue<Int16>();
                        else if (d0.Key == "dmSize") dm.devmode.dmSize = d0.Value.GetValue<Int16>();
                        else if (d0.Key == "dmDriverExtra") dm.devmode.dmDriverExtra = d0.Value.GetValue<Int16>();
                        else if (d0.Key == "dmFields") dm.devmode.dmFields = d0.Value.GetValue<int>();
                        else if (d0.Key == "dmOrientation") dm.devmode.dmOrientation = d0.Value.GetValue<Int16>();
                        else if (d0.Key == "dmPaperSize") dm.devmode.dmPaperSize = d0.Value.GetValue<Int16>();
                        else if (d0.Key == "dmPaperLength") dm.devmode.dmPaperLength = d0.Value.GetValue<Int16>();
                        else if (d0.Key == "dmPaperWidth") dm.devmode.dmPaperWidth = d0.Value.GetValue<Int16>();
                        else if (d0.Key == "dmScale") dm.devmode.dmScale = d0.Value.GetValue<Int16>();
                        else if (d0.Key == "dmCopies") dm.devmode.dmCopies = d0.Value.GetValue<Int16>();
                        else if (d0.Key == "dmDefaultSource") dm.devmode.dmDefaultSource = d0.Value.GetValue<Int16>();
                        else if (d0.Key == "dmPrintQuality") dm.devmode.dmPrintQuality = d0.Value.GetValue<Int16>();
                        else if (d0.Key == "dmColor") dm.devmode.dmColor = d0.Value.GetValue<Int16>();
                        else if (d0.Key == "dmDuplex") dm.devmode.dmDuplex = d0.Value.GetValue<Int16>();
                        else if (d0.Key == "dmYResolution") dm.devmode.dmYResolution = d0.Value.GetValue<Int16>();
                        else if (d0.Key == "dmTTOption") dm.devmode.dmTTOption = d0.Value.GetValue<Int16>();
                        else if (d0.Key == "dmCollate") dm.devmode.dmCollate = d0.Value.GetValue<Int16>();
                        else if (d0.Key == "dmFormName") dm.devmode.dmFormName = d0.Value.GetValue<string>();
                        else if (d0.Key == "dmLogPixels") dm.devmode.dmLogPixels = d0.Value.GetValue<Int16>();
                        else if (d0.Key == "dmBitsPerPel") dm.devmode.dmBitsPerPel = d0.Value.GetValue<int>();
                        else if (d0.Key == "dmPelsWidth") dm.devmode.dmPelsWidth = d0.Value.GetValue<int>();
                        else if (d0.Key == "dmPelsHeight") dm.devmode.dmPelsHeight = d0.Value.GetValue<int>();
                        else if (d0.Key == "dmDisplayFlags") dm.devmode.dmDisplayFlags = d0.Value.GetValue<int>();
                        else if (d0.Key == "dmDisplayFrequency") dm.devmode.dmDisplayFrequency = d0.Value.GetValue<int>();
                        else if (d0.Key == "dmICMMethod") dm.devmode.dmICMMethod = d0.Value.GetValue<int>();
                        else if (d0.Key == "dmICMIntent") dm.devmode.dmICMIntent = d0.Value.GetValue<int>();
                        else if (d0.Key == "dmMediaType") dm.devmode.dmMediaType = d0.Value.GetValue<int>();
                        else if (d0.Key == "dmDitherType") dm.devmode.dmDitherType = d0.Value.GetValue<int>();
                        else if (d0.Key == "dmReserved1") dm.devmode.dmReserved1 = d0.Value.GetValue<int>();
                        else if (d0.Key == "dmReserved2") dm.devmode.dmReserved2 = d0.Value.GetValue<int>();
                        else if (d0.Key == "dmPanningWidth") dm.devmode.dmPanningWidth = d0.Value.GetValue<int>();
                        else if (d0.Key == "dmPanningHeight") dm.devmode.dmPanningHeight = d0.Value.GetValue<int>();
                    }
                    // Ends work on the devmode key and moves on to the next top-level property.
                    continue;
                }
                else if (p.Key == "oemdev")
                {
                    // As in the devmode section, only the listed keys are copied, and unknown
                    // members of oemdev are skipped without error.
                    foreach (var d0 in p.Value.AsObject())
                    {
                        // dmOEMExtra is the only nested object in this section, so it gets a third
                        // loop instead of a single GetValue. Only dwSize, dwSignature and
                        // dwVersion inside it are read.
                        if (d0.Key == "dmOEMExtra")
                        {
                            foreach (var d1 in d0.Value.AsObject())
                            {
                                // All three header members are read as int. Any header member left
                                // out keeps its previous value, so sending only dwVersion leaves
                                // dwSize and dwSignature as they were.
                                if (d1.Key == "dwSize") dm.oemdev.dmOEMExtra.dwSize = d1.Value.GetValue<int>();
                                else if (d1.Key == "dwSignature") dm.oemdev.dmOEMExtra.dwSignature = d1.Value.GetValue<int>();
                                else if (d1.Key == "dwVersion") dm.oemdev.dmOEMExtra.dwVersion = d1.Value.GetValue<int>();
                            }
                        }
                        else if (d0.Key == "dwCCMain") dm.oemdev.dwCCMain = d0.Value.GetValue<int>();
                        else if (d0.Key == "dwCCYellow") dm.oemdev.dwCCYellow = d0.Value.GetValue<int>();
                        else if (d0.Key == "dwCCMagenta") dm.oemdev.dwCCMagenta = d0.Value.GetValue<int>();
                        else if (d0.Key == "dwCCCyan") dm.oemdev.dwCCCyan = d0.Value.GetValue<int>();
                        else if (d0.Key == "dwCCBlack") dm.oemdev.dwCCBlack = d0.Value.GetValue<int>();
                        else if (d0.Key == "dwCCOverlay") dm.oemdev.dwCCOverlay = d0.Value.GetValue<int>();
                        else if (d0.Key == "dwDocRibbonSplit") dm.oemdev.dwDocRibbonSplit = d0.Value.GetValue<int>();
                        else if (d0.Key == "dwDocFlip") dm.oemdev.dwDocFlip = d0.Value.GetValue<int>();
                        else if (d0.Key == "dwBPText") dm.oemdev.dwBPText = d0.Value.GetValue<int>();
                        else if (d0.Key == "dwBPDot") dm.oemdev.dwBPDot = d0.Value.GetValue<int>();
                        else if (d0.Key == "dwBPThreshold") dm.oemdev.dwBPThreshold = d0.Value.GetValue<int>();
                        else if (d0.Key == "dwBPDitherDegree") dm.oemdev.dwBPDitherDegree = d0.Value.GetValue<int>();
                        else if (d0.Key == "dwEdgeSize") dm.oemdev.dwEdgeSize = d0.Value.GetValue<int>();
                        else if (d0.Key == "dwEjectCard") dm.oemdev.dwEjectCard = d0.Value.GetValue<int>();
                        else if (d0.Key == "dwErase") dm.oemdev.dwErase = d0.Value.GetValue<int>();
                        else if (d0.Key == "dwDocHeatControl") dm.oemdev.dwDocHeatControl = d0.Value.GetValue<int>();
                        else if (d0.Key == "dwMSTrack1") dm.oemdev.dwMSTrack1 = d0.Value.GetValue<int>();
                        else if (d0.Key == "dwMSTrack2") dm.oemdev.dwMSTrack2 = d0.Value.GetValue<int>();
                        else if (d0.Key == "dwMSTrack3") dm.oemdev.dwMSTrack3 = d0.Value.GetValue<int>();
                        else if (d0.Key == "dwJISTrack") dm.oemdev.dwJISTrack = d0.Value.GetValue<int>();
                        else if (d0.Key == "dwManualEncoding") dm.oemdev.dwManualEncoding = d0.Value.GetValue<int>();
                        else if (d0.Key == "strMSTrack1") dm.oemdev.strMSTrack1 = d0.Value.GetValue<string>();
                        else if (d0.Key == "strMSTrack2") dm.oemdev.strMSTrack2 = d0.Value.GetValue<string>();
                        else if (d0.Key == "strMSTrack3") dm.oemdev.strMSTrack3 = d0.Value.GetValue<string>();
                        else if (d0.Key == "strJISTrack") dm.oemdev.strJISTrack = d0.Value.GetValue<string>();
                        else if (d0.Key == "dwDocSupply") dm.oemdev.dwDocSupply = d0.Value.GetValue<int>();
                        else if (d0.Key == "dwDocTray") dm.oemdev.dwDocTray = d0.Value.GetValue<int>();
                        else if (d0.Key == "dwDocRibbon") dm.oemdev.dwDocRibbon = d0.Value.GetValue<int>();
                        else if (d0.Key == "dwDocResin") dm.oemdev.dwDocResin = d0.Value.GetValue<int>();
                        else if (d0.Key == "dwDocQuality") dm.oemdev.dwDocQuality = d0.Value.GetValue<int>();
                        else if (d0.Key == "dwDocColor") dm.oemdev.dwDocColor = d0.Value.GetValue<int>();
                        else if (d0.Key == "dwDocDither") dm.oemdev.dwDocDither = d0.Value.GetValue<int>();
                        else if (d0.Key == "dwDocPrintSide") dm.oemdev.dwDocPrintSide = d0.Value.GetValue<int>();
                        else if (d0.Key == "dwDocMediaFront") dm.oemdev.dwDocMediaFront = d0.Value.GetValue<int>();
                        else if (d0.Key == "dwDocMediaBack") dm.oemdev.dwDocMediaBack = d0.Value.GetValue<int>();
                        else if (d0.Key == "dwDocLaminateSide") dm.oemdev.dwDocLaminateSide = d0.Value.GetValue<int>();
                        else if (d0.Key == "reserved") dm.oemdev.reserved = d0.Value.GetValue<int>();
                        else if (d0.Key == "strDocMediaUserFront") dm.oemdev.strDocMediaUserFront = d0.Value.GetValue<string>();
                        else if (d0.Key == "strDocMediaUserBack") dm.oemdev.strDocMediaUserBack = d0.Value.GetValue<string>();
                    }
                    continue;
                }
                else if (p.Key == "reserved")
                {
                    // Unlike the other sections, reserved is a single JSON string rather than an
                    // object. The whole dm.reserved field is replaced by the array that
                    // Lib.ConvertStringToByteArray returns for that string and the length 564,
                    // instead of being updated member by member.
                    dm.reserved = Lib.ConvertStringToByteArray(p.Value.GetValue<string>(), 564);
                    continue;
                }
            }

            // Reached once every top-level key has been visited. When json is empty, the loop body
            // never runs and dm comes back unchanged.
            return true;
        }
    }
}
