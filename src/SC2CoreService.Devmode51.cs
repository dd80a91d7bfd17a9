/*
 * Fills a SMART51_DEVMODE structure in place from a JSON object as a partial update: only keys
 * present in the JSON are written, and every other field keeps the value the caller already had.
 * Three top-level keys are recognised. "devmode" feeds the standard print settings in dm.devmode,
 * "oemdev" feeds the printer-specific block in dm.oemdev (including a nested dmOEMExtra header),
 * and "reserved" fills the trailing byte area. Scalars are read with JsonNode.GetValue<T>, so each
 * JSON value must already hold the numeric or string type its field expects, while byte areas go
 * through Lib conversion helpers with a fixed size per field. Any key that matches no case is
 * ignored without error.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using static SC2.SmartComm2;

namespace TelriRio
{
    public abstract partial class SC2CoreService
    {
        /// <summary>
        /// Writes straight into the caller's variable through ref, so if a conversion throws
        /// partway, the fields assigned before the failing key stay changed. The only return in the
        /// method is true, reached after every property has been visited; failures surface as
        /// exceptions rather than a false result.
        /// </summary>
        protected bool SetDevmode51(JsonObject json, ref SMART51_DEVMODE dm)
        {
            // Top-level keys are handled in the order the JsonObject enumerates them. The three
            // branches write to disjoint parts of dm, so that order does not change the result. An
            // empty object leaves dm untouched and still returns true.
            foreach (KeyValuePair<string, JsonNode?> property in json)
            {

                // Key comparisons here and in every switch below are ordinal and case-sensitive,
                // so "DevMode" or "dmcopies" would match nothing and be ignored.
                if (property.Key == "devmode")
                {
                    // AsObject requires the value to be a JSON object, so an array or scalar under
                    // "devmode" throws. A JSON null makes property.Value null, and the call then
                    // fails with a NullReferenceException.
                    foreach (KeyValuePair<string, JsonNode?> pi in property.Value.AsObject())
                    {
                        switch (pi.Key)
                        {
                            // String fields are assigned as they are; no length check is done here
                            // on the device or form name.
                            case "dmDeviceName": dm.devmode.dmDeviceName = pi.Value.GetValue<string>(); break;
                            case "dmSpecVersion": dm.devmode.dmSpecVersion = pi.Value.GetValue<short>(); break;
                            case "dmDriverVersion": dm.devmode.dmDriverVersion = pi.Value.GetValue<short>(); break;
                            case "dmSize": dm.devmode.dmSize = pi.Value.GetValue<short>(); break;
                            case "dmDriverExtra": dm.devmode.dmDriverExtra = pi.Value.GetValue<short>(); break;
                            // dmFields is read as int while its neighbours are short, so bit masks
                            // above 32767 are accepted here but would throw on the short fields.
                            case "dmFields": dm.devmode.dmFields = pi.Value.GetValue<int>(); break;
                            case "dmOrientation": dm.devmode.dmOrientation = pi.Value.GetValue<short>(); break;
                            case "dmPaperSize": dm.devmode.dmPaperSize = pi.Value.GetValue<short>(); break;
                            case "dmPaperLength": dm.devmode.dmPaperLength = pi.Value.GetValue<short>(); break;
                            case "dmPaperWidth": dm.devmode.dmPaperWidth = pi.Value.GetValue<short>(); break;
                            case "dmScale": dm.devmode.dmScale = pi.Value.GetValue<short>(); break;
                            // Short-typed fields reject values outside -32768..32767. For example,
                            // "dmCopies": 70000 throws from GetValue<short> instead of being
                            // truncated. A quoted number such as "2" is a JSON string, not a
                            // number, and is not accepted either.
                            case "dmCopies": dm.devmode.dmCopies = pi.Value.GetValue<short>(); break;
                            case "dmDefaultSource": dm.devmode.dmDefaultSource = pi.Value.GetValue<short>(); break;
                            case "dmPrintQuality": dm.devmode.dmPrintQuality = pi.Value.GetValue<short>(); break;
                            case "dmColor": dm.devmode.dmColor = pi.Value.GetValue<short>(); break;
                            case "dmDuplex": dm.devmode.dmDuplex = pi.Value.GetValue<short>(); break;
                            case "dmYResolution": dm.devmode.dmYResolution = pi.Value.GetValue<short>(); break;
                            case "dmTTOption": dm.devmode.dmTTOption = pi.Value.GetValue<short>(); break;
                            case "dmCollate": dm.devmode.dmCollate = pi.Value.GetValue<short>(); break;
                            case "dmFormName": dm.devmode.dmFormName = pi.Value.GetValue<string>(); break;
                            case "dmLogPixels": dm.devmode.dmLogPixels = pi.Value.GetValue<short>(); break;
                            // From here to the end of the devmode switch, every field is read as
                            // int.
                            case "dmBitsPerPel": dm.devmode.dmBitsPerPel = pi.Value.GetValue<int>(); break;
                            case "dmPelsWidth": dm.devmode.dmPelsWidth = pi.Value.GetValue<int>(); break;
                            case "dmPelsHeight": dm.devmode.dmPelsHeight = pi.Value.GetValue<int>(); break;
                            case "dmDisplayFlags": dm.devmode.dmDisplayFlags = pi.Value.GetValue<int>(); break;
                            case "dmDisplayFrequency": dm.devmode.dmDisplayFrequency = pi.Value.GetValue<int>(); break;
                            case "dmICMMethod": dm.devmode.dmICMMethod = pi.Value.GetValue<int>(); break;
                            case "dmICMIntent": dm.devmode.dmICMIntent = pi.Value.GetValue<int>(); break;
                            case "dmMediaType": dm.devmode.dmMediaType = pi.Value.GetValue<int>(); break;
                            case "dmDitherType": dm.devmode.dmDitherType = pi.Value.GetValue<int>(); break;
                            case "dmReserved1": dm.devmode.dmReserved1 = pi.Value.GetValue<int>(); break;
                            case "dmReserved2": dm.devmode.dmReserved2 = pi.Value.GetValue<int>(); break;
                            case "dmPanningWidth": dm.devmode.dmPanningWidth = pi.Value.GetValue<int>(); break;
                            case "dmPanningHeight": dm.devmode.dmPanningHeight = pi.Value.GetValue<int>(); break;
                        }
                    }
                }
                else if (property.Key == "oemdev")
                {
                    // This branch has the same shape as the devmode branch: each known key
                    // overwrites one dm.oemdev member, and unknown keys are skipped.
                    foreach (KeyValuePair<string, JsonNode?> pi in property.Value.AsObject())
                    {
                        switch (pi.Key)
                        {
                            //dmOEMExtra
                            case "dmOEMExtra":
                                // dmOEMExtra is a nested object rather than a scalar. Only dwSize,
                                // dwSignature and dwVersion are read from it, each as int, and
                                // other keys inside it are ignored. Because only present keys are
                                // written, sending just {"dwVersion": 3} keeps the existing size
                                // and signature.
                                foreach (KeyValuePair<string, JsonNode?> block in pi.Value.AsObject())
                                {
                                    switch (block.Key)
                                    {
                                        case "dwSize": dm.oemdev.dmOEMExtra.dwSize = block.Value.GetValue<int>(); break;
                                        case "dwSignature": dm.oemdev.dmOEMExtra.dwSignature = block.Value.GetValue<int>(); break;
                                        case "dwVersion": dm.oemdev.dmOEMExtra.dwVersion = block.Value.GetValue<int>(); break;
                                    }
                                }
                                // This break leaves the outer switch for the dmOEMExtra key; the
                                // inner switch's breaks only end each nested case.
                                break;

                            //dwASMain
                            case "dwASMain": dm.oemdev.dwASMain = pi.Value.GetValue<int>(); break;
                            case "dwASYellow": dm.oemdev.dwASYellow = pi.Value.GetValue<int>(); break;
                            case "dwASMagenta": dm.oemdev.dwASMagenta = pi.Value.GetValue<int>(); break;
                            case "dwASCyan": dm.oemdev.dwASCyan = pi.Value.GetValue<int>(); break;
                            case "dwASBlack": dm.oemdev.dwASBlack = pi.Value.GetValue<int>(); break;
                            case "dwASOverlay": dm.oemdev.dwASOverlay = pi.Value.GetValue<int>(); break;

                            case "dwASCorrectColor": dm.oemdev.dwASCorrectColor = pi.Value.GetValue<int>(); break;
                            case "dwASCorrectMono": dm.oemdev.dwASCorrectMono = pi.Value.GetValue<int>(); break;
                            case "dwASCorrectOverlay": dm.oemdev.dwASCorrectOverlay = pi.Value.GetValue<int>(); break;

                            case "dwASBPText": dm.oemdev.dwASBPText = pi.Value.GetValue<int>(); break;
                            case "dwASBPDot": dm.oemdev.dwASBPDot = pi.Value.GetValue<int>(); break;
                            case "dwASBPThreshold": dm.oemdev.dwASBPThreshold = pi.Value.GetValue<int>(); break;
                            case "dwASBPDitherDegree": dm.oemdev.dwASBPDitherDegree = pi.Value.GetValue<int>(); break;
                            case "dwASBPResin": dm.oemdev.dwASBPResin = pi.Value.GetValue<int>(); break;
                            case "dwASBPResinOnly": dm.oemdev.dwASBPResinOnly = pi.Value.GetValue<int>(); break;

                            case "dwASErase": dm.oemdev.dwASErase = pi.Value.GetValue<int>(); break;
                            case "dwASFastAlignment": dm.oemdev.dwASFastAlignment = pi.Value.GetValue<int>(); break;
                            case "dwASWaitRFUse": dm.oemdev.dwASWaitRFUse = pi.Value.GetValue<int>(); break;
                            case "dwASWaitRFSide": dm.oemdev.dwASWaitRFSide = pi.Value.GetValue<int>(); break;
                            case "dwASWaitRFPos": dm.oemdev.dwASWaitRFPos = pi.Value.GetValue<int>(); break;
                            case "dwASWaitRFTime": dm.oemdev.dwASWaitRFTime = pi.Value.GetValue<int>(); break;
                            case "dwASWaitICUse": dm.oemdev.dwASWaitICUse = pi.Value.GetValue<int>(); break;
                            case "dwASWaitICSide": dm.oemdev.dwASWaitICSide = pi.Value.GetValue<int>(); break;
                            case "dwASWaitICPos": dm.oemdev.dwASWaitICPos = pi.Value.GetValue<int>(); break;
                            case "dwASWaitICTime": dm.oemdev.dwASWaitICTime = pi.Value.GetValue<int>(); break;
                            case "dwASResolution": dm.oemdev.dwASResolution = pi.Value.GetValue<int>(); break;
                            // Byte-array members are not read with GetValue. The whole node goes
                            // to Lib.ConvertJsonNodeToByteArray with the size requested for that
                            // member, here 36, and that helper decides which node formats it
                            // accepts.
                            case "btAsReserved": dm.oemdev.btAsReserved = Lib.ConvertJsonNodeToByteArray(pi.Value, 36); break;

                            case "dwIOSupply": dm.oemdev.dwIOSupply = pi.Value.GetValue<int>(); break;
                            case "dwIOTray": dm.oemdev.dwIOTray = pi.Value.GetValue<int>(); break;

                            case "dwPrtUse": dm.oemdev.dwPrtUse = pi.Value.GetValue<int>(); break;
                            case "dwPrtSide": dm.oemdev.dwPrtSide = pi.Value.GetValue<int>(); break;
                            case "dwPrtColorFront": dm.oemdev.dwPrtColorFront = pi.Value.GetValue<int>(); break;
                            case "dwPrtColorBack": dm.oemdev.dwPrtColorBack = pi.Value.GetValue<int>(); break;
                            case "dwPrtFlipFront": dm.oemdev.dwPrtFlipFront = pi.Value.GetValue<int>(); break;
                            case "dwPrtFlipBack": dm.oemdev.dwPrtFlipBack = pi.Value.GetValue<int>(); break;
                            case "dwPrtMediaFront": dm.oemdev.dwPrtMediaFront = pi.Value.GetValue<int>(); break;
                            case "dwPrtMediaBack": dm.oemdev.dwPrtMediaBack = pi.Value.GetValue<int>(); break;
                            // The user media names are plain strings, taken without conversion or
                            // validation.
                            case "strPrtMediaUserFront": dm.oemdev.strPrtMediaUserFront = pi.Value.GetValue<string>(); break;
                            case "strPrtMediaUserBack": dm.oemdev.strPrtMediaUserBack = pi.Value.GetValue<string>(); break;
                            case "dwPrtRibbon": dm.oemdev.dwPrtRibbon = pi.Value.GetValue<int>(); break;
                            case "dwPrtSpeed": dm.oemdev.dwPrtSpeed = pi.Value.GetValue<int>(); break;
                            case "dwPrtQuality": dm.oemdev.dwPrtQuality = pi.Value.GetValue<int>(); break;
                            case "dwPrtDither": dm.oemdev.dwPrtDither = pi.Value.GetValue<int>(); break;
                            case "dwPrtHeatControl": dm.oemdev.dwPrtHeatControl = pi.Value.GetValue<int>(); break;
                            case "dwPrtRibbonSplit": dm.oemdev.dwPrtRibbonSplit = pi.Value.GetValue<int>(); break;
                            case "dwPrtAntiAliasing": dm.oemdev.dwPrtAntiAliasing = pi.Value.GetValue<int>(); break;
                            case "dwPrtOptions": dm.oemdev.dwPrtOptions = pi.Value.GetValue<int>(); break;
                            // The same helper is used here with a size of 32 for the print
                            // reserved area. The lamination and encoding reserved areas below use
                            // 40, and the trailing oemdev reserved area uses 100.
                            case "btPrtReserved": dm.oemdev.btPrtReserved = Lib.ConvertJsonNodeToByteArray(pi.Value, 32); break;

                            case "dwLamUse": dm.oemdev.dwLamUse = pi.Value.GetValue<int>(); break;
                            case "dwLamSide": dm.oemdev.dwLamSide = pi.Value.GetValue<int>(); break;
                            case "dwLamOverlay": dm.oemdev.dwLamOverlay = pi.Value.GetValue<int>(); break;
                            // Lamination has three int settings followed by a 40-byte reserved
                            // area sized the same way.
                            case "btLamReserved": dm.oemdev.btLamReserved = Lib.ConvertJsonNodeToByteArray(pi.Value, 40); break;

                            case "dwEncUse": dm.oemdev.dwEncUse = pi.Value.GetValue<int>(); break;
                            case "dwEncSide": dm.oemdev.dwEncSide = pi.Value.GetValue<int>(); break;
                            case "dwEncCoer": dm.oemdev.dwEncCoer = pi.Value.GetValue<int>(); break;
                            case "dwEncMagRepeat": dm.oemdev.dwEncMagRepeat = pi.Value.GetValue<int>(); break;
                            case "dwEncMagFlipBefore": dm.oemdev.dwEncMagFlipBefore = pi.Value.GetValue<int>(); break;
                            case "dwEncMagFlipAfter": dm.oemdev.dwEncMagFlipAfter = pi.Value.GetValue<int>(); break;
                            case "dwEncUseUserOption": dm.oemdev.dwEncUseUserOption = pi.Value.GetValue<int>(); break;
                            case "dwEncUserHeadValue": dm.oemdev.dwEncUserHeadValue = pi.Value.GetValue<int>(); break;
                            case "dwEncFormat1": dm.oemdev.dwEncFormat1 = pi.Value.GetValue<int>(); break;
                            case "dwEncFormat2": dm.oemdev.dwEncFormat2 = pi.Value.GetValue<int>(); break;
                            case "dwEncFormat3": dm.oemdev.dwEncFormat3 = pi.Value.GetValue<int>(); break;
                            case "dwEncFormatJ": dm.oemdev.dwEncFormatJ = pi.Value.GetValue<int>(); break;
                            case "dwEncDensity1": dm.oemdev.dwEncDensity1 = pi.Value.GetValue<int>(); break;
                            case "dwEncDensity2": dm.oemdev.dwEncDensity2 = pi.Value.GetValue<int>(); break;
                            case "dwEncDensity3": dm.oemdev.dwEncDensity3 = pi.Value.GetValue<int>(); break;
                            case "dwEncDensityJ": dm.oemdev.dwEncDensityJ = pi.Value.GetValue<int>(); break;
                            case "dwEncOption1": dm.oemdev.dwEncOption1 = pi.Value.GetValue<int>(); break;
                            case "dwEncOption2": dm.oemdev.dwEncOption2 = pi.Value.GetValue<int>(); break;
                            case "dwEncOption3": dm.oemdev.dwEncOption3 = pi.Value.GetValue<int>(); break;
                            case "dwEncOptionJ": dm.oemdev.dwEncOptionJ = pi.Value.GetValue<int>(); break;

                            // Track data strings are copied unchanged; no character set or track
                            // length is checked at this point.
                            case "strEncTrack1": dm.oemdev.strEncTrack1 = pi.Value.GetValue<string>(); break;
                            case "strEncTrack2": dm.oemdev.strEncTrack2 = pi.Value.GetValue<string>(); break;
                            case "strEncTrack3": dm.oemdev.strEncTrack3 = pi.Value.GetValue<string>(); break;
                            case "strEncJISTrack": dm.oemdev.strEncJISTrack = pi.Value.GetValue<string>(); break;
                            case "strEncMSST1": dm.oemdev.strEncMSST1 = pi.Value.GetValue<string>(); break;
                            case "strEncMSST2": dm.oemdev.strEncMSST2 = pi.Value.GetValue<string>(); break;
                            case "strEncMSST3": dm.oemdev.strEncMSST3 = pi.Value.GetValue<string>(); break;
                            case "strEncMSSTJ": dm.oemdev.strEncMSSTJ = pi.Value.GetValue<string>(); break;
                            case "strEncMSET1": dm.oemdev.strEncMSET1 = pi.Value.GetValue<string>(); break;
                            case "strEncMSET2": dm.oemdev.strEncMSET2 = pi.Value.GetValue<string>(); break;
                            case "strEncMSET3": dm.oemdev.strEncMSET3 = pi.Value.GetValue<string>(); break;
                            case "strEncMSETJ": dm.oemdev.strEncMSETJ = pi.Value.GetValue<string>(); break;
                            case "btEncReserved": dm.oemdev.btEncReserved = Lib.ConvertJsonNodeToByteArray(pi.Value, 40); break;
                            // This "reserved" key sits inside "oemdev" and fills
                            // dm.oemdev.reserved. It is separate from the top-level "reserved"
                            // handled after this loop.
                            case "reserved": dm.oemdev.reserved = Lib.ConvertJsonNodeToByteArray(pi.Value, 100); break;
                        }
                    }
                }
                else if (property.Key == "reserved")
                {
                    // Unlike the oemdev byte areas, the top-level reserved block must be a JSON
                    // string, because GetValue<string> throws on any other kind. The string is
                    // then passed to Lib.ConvertStringToByteArray with a size of 564.
                    dm.reserved = Lib.ConvertStringToByteArray(property.Value.GetValue<string>(), 564);
                }
            }
            // Reached only when no conversion threw. A caller checking the result cannot tell a
            // full update from one where every key was unknown and nothing changed.
            return true;
        }
    }
}
