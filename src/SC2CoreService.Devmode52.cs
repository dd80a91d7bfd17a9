/*
 * Fills a SMART52_DEVMODE structure held by the caller from a JSON object, so that print settings
 * sent as JSON can be laid over an existing structure. SetDevmode52 walks the top-level keys. For
 * the two it knows, "devmode" and "oemdev", it walks the inner object and copies each known key
 * into the matching field of dm.devmode or dm.oemdev. Unlisted keys are skipped, and fields whose
 * keys are absent keep what the caller put in dm before the call, so dm should already hold a full
 * base. Because dm is passed by ref, each assignment lands in the caller's variable at once, with
 * no staging copy.
 */
using SC2;
using System.Text.Json.Nodes;

namespace TelriRio {
    public abstract partial class SC2CoreService {
        /// <summary>
        /// The only path out is return true, so bad input shows up solely as an exception from
        /// AsObject, GetValue or the byte-array helper. Such an exception leaves dm partly updated:
        /// keys seen before the failing one are already written through the ref, and later ones are
        /// not. A caller that needs all-or-nothing should pass a copy and assign it back only after
        /// this returns. Example: {"devmode":{"dmCopies":2,"dmColor":"x"}} sets dmCopies to 2, then
        /// throws on dmColor.
        /// </summary>
        protected bool SetDevmode52(JsonObject json, ref SmartComm2.SMART52_DEVMODE dm) {
            // Top-level keys are visited in the order they appear in the JSON. Keys other than the
            // two tested below are passed over without error. The comparisons are exact and
            // case-sensitive, so "DevMode" or "OemDev" is ignored as well.
            foreach (var kvp in json) {
                // The value under "devmode" must be a JSON object. AsObject throws for an array or
                // a scalar, and a JSON null gives a null node, so the call fails with a null
                // reference.
                if (kvp.Key == "devmode") {
                    // Each inner key is handled by its own case, so keys may come in any order and
                    // in any subset; no key is required, and an empty object changes nothing.
                    foreach (var node in kvp.Value.AsObject()) {
                        // The switch has no default, so an unknown inner key is dropped silently.
                        // Each case reads the value with GetValue of the field's type. A number
                        // outside that type's range, a fraction for an integer field, or a string
                        // where a number is expected throws rather than being truncated or
                        // coerced.
                        switch (node.Key) {
                            case "dmDeviceName":
                                // Strings are assigned as given, with no length check in this
                                // method. An explicit JSON null makes node.Value null, so this
                                // call and every other GetValue call throws rather than clearing
                                // the field.
                                dm.devmode.dmDeviceName = node.Value.GetValue<string>();
                                break;
                            case "dmSpecVersion":
                                // Short fields accept only -32768 to 32767. For example, 40000
                                // throws here instead of wrapping to a negative value, and so does
                                // 1.5.
                                dm.devmode.dmSpecVersion = node.Value.GetValue<short>();
                                break;
                            case "dmDriverVersion":
                                dm.devmode.dmDriverVersion = node.Value.GetValue<short>();
                                break;
                            case "dmSize":
                                // dmSize and dmDriverExtra are stored exactly as given. Nothing
                                // here checks them against the size of the structure or of the
                                // oemdev block, and nothing recomputes them when other fields
                                // change.
                                dm.devmode.dmSize = node.Value.GetValue<short>();
                                break;
                            case "dmDriverExtra":
                                dm.devmode.dmDriverExtra = node.Value.GetValue<short>();
                                break;
                            case "dmFields":
                                // dmFields is read as a full int and is written only when the JSON
                                // names it. Setting other devmode keys leaves the caller's
                                // dmFields value unchanged.
                                dm.devmode.dmFields = node.Value.GetValue<int>();
                                break;
                            case "dmOrientation":
                                dm.devmode.dmOrientation = node.Value.GetValue<short>();
                                break;
                            case "dmPaperSize":
                                dm.devmode.dmPaperSize = node.Value.GetValue<short>();
                                break;
                            case "dmPaperLength":
                                dm.devmode.dmPaperLength = node.Value.GetValue<short>();
                                break;
                            case "dmPaperWidth":
                                dm.devmode.dmPaperWidth = node.Value.GetValue<short>();
                                break;
                            case "dmScale":
                                dm.devmode.dmScale = node.Value.GetValue<short>();
                                break;
                            case "dmCopies":
                                // Only the short limits are enforced, so 0 or a negative number is
                                // stored as given for this and the other short fields.
                                dm.devmode.dmCopies = node.Value.GetValue<short>();
                                break;
                            case "dmDefaultSource":
                                dm.devmode.dmDefaultSource = node.Value.GetValue<short>();
                                break;
                            case "dmPrintQuality":
                                dm.devmode.dmPrintQuality = node.Value.GetValue<short>();
                                break;
                            case "dmColor":
                                dm.devmode.dmColor = node.Value.GetValue<short>();
                                break;
                            case "dmDuplex":
                                dm.devmode.dmDuplex = node.Value.GetValue<short>();
                                break;
                            case "dmYResolution":
                                dm.devmode.dmYResolution = node.Value.GetValue<short>();
                                break;
                            case "dmTTOption":
                                dm.devmode.dmTTOption = node.Value.GetValue<short>();
                                break;
                            case "dmCollate":
                                dm.devmode.dmCollate = node.Value.GetValue<short>();
                                break;
                            case "dmFormName":
                                // The second string in the devmode part is taken verbatim like
                                // dmDeviceName, including an empty string.
                                dm.devmode.dmFormName = node.Value.GetValue<string>();
                                break;
                            case "dmLogPixels":
                                dm.devmode.dmLogPixels = node.Value.GetValue<short>();
                                break;
                            case "dmBitsPerPel":
                                // From dmBitsPerPel to dmPanningHeight every devmode field is read
                                // as int. Values up to 2147483647 are accepted, and larger ones
                                // throw.
                                dm.devmode.dmBitsPerPel = node.Value.GetValue<int>();
                                break;
                            case "dmPelsWidth":
                                dm.devmode.dmPelsWidth = node.Value.GetValue<int>();
                                break;
                            case "dmPelsHeight":
                                dm.devmode.dmPelsHeight = node.Value.GetValue<int>();
                                break;
                            case "dmDisplayFlags":
                                dm.devmode.dmDisplayFlags = node.Value.GetValue<int>();
                                break;
                            case "dmDisplayFrequency":
                                dm.devmode.dmDisplayFrequency = node.Value.GetValue<int>();
                                break;
                            case "dmICMMethod":
                                dm.devmode.dmICMMethod = node.Value.GetValue<int>();
                                break;
                            case "dmICMIntent":
                                dm.devmode.dmICMIntent = node.Value.GetValue<int>();
                                break;
                            case "dmMediaType":
                                dm.devmode.dmMediaType = node.Value.GetValue<int>();
                                break;
                            case "dmDitherType":
                                dm.devmode.dmDitherType = node.Value.GetValue<int>();
                                break;
                            case "dmReserved1":
                                dm.devmode.dmReserved1 = node.Value.GetValue<int>();
                                break;
                            case "dmReserved2":
                                dm.devmode.dmReserved2 = node.Value.GetValue<int>();
                                break;
                            case "dmPanningWidth":
                                dm.devmode.dmPanningWidth = node.Value.GetValue<int>();
                                break;
                            case "dmPanningHeight":
                                dm.devmode.dmPanningHeight = node.Value.GetValue<int>();
                                break;
                        }
                    }
                }
                // This is a separate if, not an else, so one JSON object may carry both sections
                // and each is applied in turn. The same shape rule holds: the value must be an
                // object. If this section is absent, all of dm.oemdev stays as passed in.
                if (kvp.Key == "oemdev") {
                    foreach (var node in kvp.Value.AsObject()) {
                        // As in the devmode branch, unknown keys fall through with no default.
                        // Scalars are read with GetValue of the field's type: int for the dw
                        // fields and string for the str fields.
                        switch (node.Key) {
                            case "dmOEMExtra":
                                // dmOEMExtra is the only nested object. Its value must itself be a
                                // JSON object, and only dwSize, dwSignature and dwVersion inside
                                // it are copied; other keys there are ignored. Example:
                                // {"dmOEMExtra":{"dwVersion":3}} changes dwVersion alone and
                                // leaves dwSize and dwSignature as the caller set them.
                                foreach (var oem in node.Value.AsObject()) {
                                    switch (oem.Key) {
                                        case "dwSize":
                                            dm.oemdev.dmOEMExtra.dwSize = oem.Value.GetValue<int>();
                                            break;
                                        case "dwSignature":
                                            dm.oemdev.dmOEMExtra.dwSignature = oem.Value.GetValue<int>();
                                            break;
                                        case "dwVersion":
                                            dm.oemdev.dmOEMExtra.dwVersion = oem.Value.GetValue<int>();
                                            break;
                                    }
                                }
                                // This break ends the outer dmOEMExtra case. The breaks inside the
                                // inner switch end only the nested cases.
                                break;
                            case "dwASMain":
                                // From here the oemdev scalars are int, apart from the str fields
                                // and the bt blocks. A JSON true or false is not converted to 1 or
                                // 0 for them; GetValue throws.
                                dm.oemdev.dwASMain = node.Value.GetValue<int>();
                                break;
                            case "dwASYellow":
                                dm.oemdev.dwASYellow = node.Value.GetValue<int>();
                                break;
                            case "dwASMagenta":
                                dm.oemdev.dwASMagenta = node.Value.GetValue<int>();
                                break;
                            case "dwASCyan":
                                dm.oemdev.dwASCyan = node.Value.GetValue<int>();
                                break;
                            case "dwASBlack":
                                dm.oemdev.dwASBlack = node.Value.GetValue<int>();
                                break;
                            case "dwASOverlay":
                                dm.oemdev.dwASOverlay = node.Value.GetValue<int>();
                                break;
                            case "dwASCorrectColor":
                                dm.oemdev.dwASCorrectColor = node.Value.GetValue<int>();
                                break;
                            case "dwASCorrectMono":
                                dm.oemdev.dwASCorrectMono = node.Value.GetValue<int>();
                                break;
                            case "dwASCorrectOverlay":
                                dm.oemdev.dwASCorrectOverlay = node.Value.GetValue<int>();
                                break;
                            case "dwASBPText":
                                dm.oemdev.dwASBPText = node.Value.GetValue<int>();
                                break;
                            case "dwASBPDot":
                                dm.oemdev.dwASBPDot = node.Value.GetValue<int>();
                                break;
                            case "dwASBPThreshold":
                                dm.oemdev.dwASBPThreshold = node.Value.GetValue<int>();
                                break;
                            case "dwASBPDitherDegree":
                                dm.oemdev.dwASBPDitherDegree = node.Value.GetValue<int>();
                                break;
                            case "dwASBPResin":
                                dm.oemdev.dwASBPResin = node.Value.GetValue<int>();
                                break;
                            case "dwASBPResinOnly":
                                dm.oemdev.dwASBPResinOnly = node.Value.GetValue<int>();
                                break;
                            case "dwASErase":
                                dm.oemdev.dwASErase = node.Value.GetValue<int>();
                                break;
                            case "dwASFastAlignment":
                                dm.oemdev.dwASFastAlignment = node.Value.GetValue<int>();
                                break;
                            case "dwASWaitRFUse":
                                dm.oemdev.dwASWaitRFUse = node.Value.GetValue<int>();
                                break;
                            case "dwASWaitRFSide":
                                dm.oemdev.dwASWaitRFSide = node.Value.GetValue<int>();
                                break;
                            case "dwASWaitRFPos":
                                dm.oemdev.dwASWaitRFPos = node.Value.GetValue<int>();
                                break;
                            case "dwASWaitRFTime":
                                dm.oemdev.dwASWaitRFTime = node.Value.GetValue<int>();
                                break;
                            case "dwASWaitICUse":
                                dm.oemdev.dwASWaitICUse = node.Value.GetValue<int>();
                                break;
                            case "dwASWaitICSide":
                                dm.oemdev.dwASWaitICSide = node.Value.GetValue<int>();
                                break;
                            case "dwASWaitICPos":
                                dm.oemdev.dwASWaitICPos = node.Value.GetValue<int>();
                                break;
                            case "dwASWaitICTime":
                                dm.oemdev.dwASWaitICTime = node.Value.GetValue<int>();
                                break;
                            case "dwASResolution":
                                dm.oemdev.dwASResolution = node.Value.GetValue<int>();
                                break;
                            case "btAsReserved":
                                // Byte blocks are not read with GetValue. The node goes to
                                // Lib.ConvertJsonNodeToByteArray with a count that differs per
                                // block: 36 here, then 32, 40, 36 and 100 further down. Whatever
                                // array that call returns replaces the field outright rather than
                                // being merged into the old contents.
                                dm.oemdev.btAsReserved = Lib.ConvertJsonNodeToByteArray(node.Value, 36);
                                break;
                            case "dwIOSupply":
                                dm.oemdev.dwIOSupply = node.Value.GetValue<int>();
                                break;
                            case "dwIOTray":
                                dm.oemdev.dwIOTray = node.Value.GetValue<int>();
                                break;
                            case "dwPrtUse":
                                dm.oemdev.dwPrtUse = node.Value.GetValue<int>();
                                break;
                            case "dwPrtSide":
                                dm.oemdev.dwPrtSide = node.Value.GetValue<int>();
                                break;
                            case "dwPrtColorFront":
                                dm.oemdev.dwPrtColorFront = node.Value.GetValue<int>();
                                break;
                            case "dwPrtColorBack":
                                dm.oemdev.dwPrtColorBack = node.Value.GetValue<int>();
                                break;
                            case "dwPrtFlipFront":
                                dm.oemdev.dwPrtFlipFront = node.Value.GetValue<int>();
                                break;
                            case "dwPrtFlipBack":
                                dm.oemdev.dwPrtFlipBack = node.Value.GetValue<int>();
                                break;
                            case "dwPrtMediaFront":
                                dm.oemdev.dwPrtMediaFront = node.Value.GetValue<int>();
                                break;
                            case "dwPrtMediaBack":
                                dm.oemdev.dwPrtMediaBack = node.Value.GetValue<int>();
                                break;
                            case "strPrtMediaUserFront":
                                // User media names are strings taken as given. No length limit or
                                // character check is applied in this method, for front or back.
                                dm.oemdev.strPrtMediaUserFront = node.Value.GetValue<string>();
                                break;
                            case "strPrtMediaUserBack":
                                dm.oemdev.strPrtMediaUserBack = node.Value.GetValue<string>();
                                break;
                            case "dwPrtRibbon":
                                dm.oemdev.dwPrtRibbon = node.Value.GetValue<int>();
                                break;
                            case "dwPrtSpeed":
                                dm.oemdev.dwPrtSpeed = node.Value.GetValue<int>();
                                break;
                            case "dwPrtQuality":
                                dm.oemdev.dwPrtQuality = node.Value.GetValue<int>();
                                break;
                            case "dwPrtDither":
                                dm.oemdev.dwPrtDither = node.Value.GetValue<int>();
                                break;
                            case "dwPrtHeatControl":
                                dm.oemdev.dwPrtHeatControl = node.Value.GetValue<int>();
                                break;
                            case "dwPrtRibbonSplit":
                                dm.oemdev.dwPrtRibbonSplit = node.Value.GetValue<int>();
                                break;
                            case "dwPrtAntiAliasing":
                                dm.oemdev.dwPrtAntiAliasing = node.Value.GetValue<int>();
                                break;
                            case "dwPrtOptions":
                                dm.oemdev.dwPrtOptions = node.Value.GetValue<int>();
                                break;
                            case "btPrtReserved":
                                // This block gets the count 32 and is converted the same way as
                                // btAsReserved; its returned array replaces the field.
                                dm.oemdev.btPrtReserved = Lib.ConvertJsonNodeToByteArray(node.Value, 32);
                                break;
                            case "dwLamUse":
                                dm.oemdev.dwLamUse = node.Value.GetValue<int>();
                                break;
                            case "dwLamSide":
                                dm.oemdev.dwLamSide = node.Value.GetValue<int>();
                                break;
                            case "dwLamOverlay":
                                dm.oemdev.dwLamOverlay = node.Value.GetValue<int>();
                                break;
                            case "btLamReserved":
                                // This block gets the count 40 and is handled like the other
                                // reserved byte blocks.
                                dm.oemdev.btLamReserved = Lib.ConvertJsonNodeToByteArray(node.Value, 40);
                                break;
                            case "dwEncUse":
                                // The dwEnc values from here to dwEncOptionJ are independent ints.
                                // Setting one does not change or check any other.
                                dm.oemdev.dwEncUse = node.Value.GetValue<int>();
                                break;
                            case "dwEncSide":
                                dm.oemdev.dwEncSide = node.Value.GetValue<int>();
                                break;
                            case "dwEncCoer":
                                dm.oemdev.dwEncCoer = node.Value.GetValue<int>();
                                break;
                            case "dwEncMagRepeat":
                                dm.oemdev.dwEncMagRepeat = node.Value.GetValue<int>();
                                break;
                            case "dwEncMagFlipBefore":
                                dm.oemdev.dwEncMagFlipBefore = node.Value.GetValue<int>();
                                break;
                            case "dwEncMagFlipAfter":
                                dm.oemdev.dwEncMagFlipAfter = node.Value.GetValue<int>();
                                break;
                            case "dwEncUseUserOption":
                                dm.oemdev.dwEncUseUserOption = node.Value.GetValue<int>();
                                break;
                            case "dwEncUserHeadValue":
                                dm.oemdev.dwEncUserHeadValue = node.Value.GetValue<int>();
                                break;
                            case "dwEncFormat1":
                                dm.oemdev.dwEncFormat1 = node.Value.GetValue<int>();
                                break;
                            case "dwEncFormat2":
                                dm.oemdev.dwEncFormat2 = node.Value.GetValue<int>();
                                break;
                            case "dwEncFormat3":
                                dm.oemdev.dwEncFormat3 = node.Value.GetValue<int>();
                                break;
                            case "dwEncFormatJ":
                                dm.oemdev.dwEncFormatJ = node.Value.GetValue<int>();
                                break;
                            case "dwEncDensity1":
                                dm.oemdev.dwEncDensity1 = node.Value.GetValue<int>();
                                break;
                            case "dwEncDensity2":
                                dm.oemdev.dwEncDensity2 = node.Value.GetValue<int>();
                                break;
                            case "dwEncDensity3":
                                dm.oemdev.dwEncDensity3 = node.Value.GetValue<int>();
                                break;
                            case "dwEncDensityJ":
                                dm.oemdev.dwEncDensityJ = node.Value.GetValue<int>();
                                break;
                            case "dwEncOption1":
                                dm.oemdev.dwEncOption1 = node.Value.GetValue<int>();
                                break;
                            case "dwEncOption2":
                                dm.oemdev.dwEncOption2 = node.Value.GetValue<int>();
                                break;
                            case "dwEncOption3":
                                dm.oemdev.dwEncOption3 = node.Value.GetValue<int>();
                                break;
                            case "dwEncOptionJ":
                                dm.oemdev.dwEncOptionJ = node.Value.GetValue<int>();
                                break;
                            case "strEncTrack1":
                                // Track strings are copied without any check of characters or
                                // length in this method. A JSON number here throws, because
                                // GetValue<string> does not turn numbers into text.
                                dm.oemdev.strEncTrack1 = node.Value.GetValue<string>();
                                break;
                            case "strEncTrack2":
                                dm.oemdev.strEncTrack2 = node.Value.GetValue<string>();
                                break;
                            case "strEncTrack3":
                                dm.oemdev.strEncTrack3 = node.Value.GetValue<string>();
                                break;
                            case "strEncJISTrack":
                                dm.oemdev.strEncJISTrack = node.Value.GetValue<string>();
                                break;
                            case "strEncMSST1":
                                dm.oemdev.strEncMSST1 = node.Value.GetValue<string>();
                                break;
                            case "strEncMSST2":
                                dm.oemdev.strEncMSST2 = node.Value.GetValue<string>();
                                break;
                            case "strEncMSST3":
                                dm.oemdev.strEncMSST3 = node.Value.GetValue<string>();
                                break;
                            case "strEncMSSTJ":
                                dm.oemdev.strEncMSSTJ = node.Value.GetValue<string>();
                                break;
                            case "strEncMSET1":
                                dm.oemdev.strEncMSET1 = node.Value.GetValue<string>();
                                break;
                            case "strEncMSET2":
                                dm.oemdev.strEncMSET2 = node.Value.GetValue<string>();
                                break;
                            case "strEncMSET3":
                                dm.oemdev.strEncMSET3 = node.Value.GetValue<string>();
                                break;
                            case "strEncMSETJ":
                                dm.oemdev.strEncMSETJ = node.Value.GetValue<string>();
                                break;
                            case "dwEncJISOption":
                                // This int sits after the encoder strings in the switch. Its
                                // position in the switch does not matter, because each key is
                                // matched on its own.
                                dm.oemdev.dwEncJISOption = node.Value.GetValue<int>();
                                break;
                            case "btEncReserved":
                                // The encoder reserved block gets the count 36, like btAsReserved,
                                // and is replaced by the returned array.
                                dm.oemdev.btEncReserved = Lib.ConvertJsonNodeToByteArray(node.Value, 36);
                                break;
                            case "reserved":
                                // reserved gets the largest count, 100. As with the other byte
                                // blocks, the array returned by Lib replaces the field.
                                dm.oemdev.reserved = Lib.ConvertJsonNodeToByteArray(node.Value, 100);
                                break;
                        }
                    }
                }
            }
            // Reaching here means every recognised key was written. True is returned even when the
            // JSON held no recognised key at all: for example, an empty object {} leaves dm
            // exactly as passed in.
            return true;
        }
    }
}
