/*
 * Fills a SMART81_DEVMODE value from a JSON object by copying named members one at a time. The
 * top-level object may hold a "devmode" object, whose keys set members of dm.devmode, and an
 * "oemdev" object, whose keys set members of dm.oemdev; inside "oemdev", the "dmOEMExtra" key
 * holds a further nested object. Keys are matched by exact, case-sensitive name, and keys the
 * switches don't name are skipped at every level. Members the JSON doesn't mention keep whatever
 * value the caller already had in dm, so the caller decides the starting values. Numbers are read
 * with GetValue at the member's width, strings are read as strings, and the reserved byte blocks
 * go through Lib.ConvertJsonNodeToByteArray with a count for each field.
 */
using System.Text.Json.Nodes;
using SC2;

namespace TelriRio
{
    public abstract partial class SC2CoreService
    {
        /// <summary>
        /// Applies json on top of dm as a partial update. Because dm is passed by ref, each
        /// assignment lands in the caller's variable as it runs, not at the end. If a GetValue,
        /// AsObject or conversion call throws part way through, the exception leaves this method.
        /// The members set before that point stay changed, and the members after it do not. For
        /// example, {"devmode":{"dmCopies":2},"oemdev":{"dwPrtSide":1}} changes only
        /// dm.devmode.dmCopies to 2 and dm.oemdev.dwPrtSide to 1.
        /// </summary>
        protected bool SetDevmode81(JsonObject json, ref SmartComm2.SMART81_DEVMODE dm)
        {
            // Top-level keys are visited in the order they appear in the object. The "devmode" and
            // "oemdev" branches write to separate parts of dm, so their relative order doesn't
            // change the result. Any other top-level key, such as "DevMode" with different casing,
            // matches neither branch and is passed over without error.
            foreach (var kvp in json)
            {
                // The value under "devmode" must be a JSON object. AsObject throws for an array or
                // a plain value. A JSON null makes kvp.Value a null reference, so calling AsObject
                // on it throws a NullReferenceException.
                if (kvp.Key == "devmode")
                {
                    foreach (var kvp2 in kvp.Value.AsObject())
                    {
                        // The switch has no default branch, so an unknown or misspelled key inside
                        // "devmode" is ignored silently. For example, "dmcopies" in lower case
                        // leaves dmCopies unchanged, and nothing reports that the key was skipped.
                        switch (kvp2.Key)
                        {
                            case "dmDeviceName":
                                // Takes the string as given. No length is checked or adjusted
                                // here, so a value longer than the member can hold reaches the
                                // struct unchanged. The same holds for dmFormName and for every
                                // str member under "oemdev".
                                dm.devmode.dmDeviceName = kvp2.Value.GetValue<string>();
                                break;
                            case "dmSpecVersion":
                                // Members read with GetValue<short> need a JSON number that fits
                                // in 16 bits, from -32768 to 32767. A value such as 40000, or a
                                // quoted "2", fails inside GetValue instead of being stored. A
                                // value of 2.5 is also not stored. The members read with
                                // GetValue<int> accept the full 32-bit range.
                                dm.devmode.dmSpecVersion = kvp2.Value.GetValue<short>();
                                break;
                            case "dmDriverVersion":
                                dm.devmode.dmDriverVersion = kvp2.Value.GetValue<short>();
                                break;
                            case "dmSize":
                                // dmSize and dmDriverExtra are copied as sent. They are not
                                // recomputed from the struct layout, so if the JSON omits them
                                // they keep the caller's previous values.
                                dm.devmode.dmSize = kvp2.Value.GetValue<short>();
                                break;
                            case "dmDriverExtra":
                                dm.devmode.dmDriverExtra = kvp2.Value.GetValue<short>();
                                break;
                            case "dmFields":
                                // dmFields is never derived from the keys present. Sending only
                                // "dmCopies":2 sets dmCopies and leaves dmFields exactly as it
                                // was. Any bits that should mark dmCopies as supplied have to
                                // arrive in this key explicitly. dmFields is one of the int-width
                                // members in this object, while most of its neighbours are short.
                                dm.devmode.dmFields = kvp2.Value.GetValue<int>();
                                break;
                            case "dmOrientation":
                                dm.devmode.dmOrientation = kvp2.Value.GetValue<short>();
                                break;
                            case "dmPaperSize":
                                dm.devmode.dmPaperSize = kvp2.Value.GetValue<short>();
                                break;
                            case "dmPaperLength":
                                dm.devmode.dmPaperLength = kvp2.Value.GetValue<short>();
                                break;
                            case "dmPaperWidth":
                                dm.devmode.dmPaperWidth = kvp2.Value.GetValue<short>();
                                break;
                            case "dmScale":
                                dm.devmode.dmScale = kvp2.Value.GetValue<short>();
                                break;
                            case "dmCopies":
                                dm.devmode.dmCopies = kvp2.Value.GetValue<short>();
                                break;
                            case "dmDefaultSource":
                                dm.devmode.dmDefaultSource = kvp2.Value.GetValue<short>();
                                break;
                            case "dmPrintQuality":
                                dm.devmode.dmPrintQuality = kvp2.Value.GetValue<short>();
                                break;
                            case "dmColor":
                                dm.devmode.dmColor = kvp2.Value.GetValue<short>();
                                break;
                            case "dmDuplex":
                                dm.devmode.dmDuplex = kvp2.Value.GetValue<short>();
                                break;
                            case "dmYResolution":
                                dm.devmode.dmYResolution = kvp2.Value.GetValue<short>();
                                break;
                            case "dmTTOption":
                                dm.devmode.dmTTOption = kvp2.Value.GetValue<short>();
                                break;
                            case "dmCollate":
                                dm.devmode.dmCollate = kvp2.Value.GetValue<short>();
                                break;
                            case "dmFormName":
                                // A JSON number or null here does not become a string.
                                // GetValue<string> needs a JSON string, and on a null the call is
                                // made on a null reference and throws.
                                dm.devmode.dmFormName = kvp2.Value.GetValue<string>();
                                break;
                            case "dmLogPixels":
                                dm.devmode.dmLogPixels = kvp2.Value.GetValue<short>();
                                break;
                            case "dmBitsPerPel":
                                // From this key down to dmPanningHeight, every member is read as
                                // int. A value that fits in short still works here, because the
                                // width only limits the upper bound. For example, 1920 is stored
                                // as 1920.
                                dm.devmode.dmBitsPerPel = kvp2.Value.GetValue<int>();
                                break;
                            case "dmPelsWidth":
                                dm.devmode.dmPelsWidth = kvp2.Value.GetValue<int>();
                                break;
                            case "dmPelsHeight":
                                dm.devmode.dmPelsHeight = kvp2.Value.GetValue<int>();
                                break;
                            case "dmDisplayFlags":
                                dm.devmode.dmDisplayFlags = kvp2.Value.GetValue<int>();
                                break;
                            case "dmDisplayFrequency":
                                dm.devmode.dmDisplayFrequency = kvp2.Value.GetValue<int>();
                                break;
                            case "dmICMMethod":
                                dm.devmode.dmICMMethod = kvp2.Value.GetValue<int>();
                                break;
                            case "dmICMIntent":
                                dm.devmode.dmICMIntent = kvp2.Value.GetValue<int>();
                                break;
                            case "dmMediaType":
                                dm.devmode.dmMediaType = kvp2.Value.GetValue<int>();
                                break;
                            case "dmDitherType":
                                dm.devmode.dmDitherType = kvp2.Value.GetValue<int>();
                                break;
                            case "dmReserved1":
                                // The reserved members are copied like the others, so the JSON can
                                // overwrite them. If the JSON leaves them out, they keep the
                                // caller's values.
                                dm.devmode.dmReserved1 = kvp2.Value.GetValue<int>();
                                break;
                            case "dmReserved2":
                                dm.devmode.dmReserved2 = kvp2.Value.GetValue<int>();
                                break;
                            case "dmPanningWidth":
                                dm.devmode.dmPanningWidth = kvp2.Value.GetValue<int>();
                                break;
                            case "dmPanningHeight":
                                dm.devmode.dmPanningHeight = kvp2.Value.GetValue<int>();
                                break;
                        }
                    }
                }
                else if (kvp.Key == "oemdev")
                {
                    // As with "devmode", this value must be a JSON object, or AsObject or the null
                    // dereference throws.
                    foreach (var kvp2 in kvp.Value.AsObject())
                    {
                        // Unknown keys inside "oemdev" are ignored, because this switch also has
                        // no default branch. Each key that does match writes exactly one member of
                        // dm.oemdev. dmOEMExtra is the one key that writes three members.
                        switch (kvp2.Key)
                        {
                            case "dmOEMExtra":
                                // dmOEMExtra is the only member filled from a nested object rather
                                // than from a single value, so its value must itself be a JSON
                                // object. Sub-keys other than dwSize, dwSignature and dwVersion
                                // are skipped. Any of the three that is left out keeps its
                                // previous value. For example, {"dwVersion":3} changes only
                                // dmOEMExtra.dwVersion.
                                foreach (var kvp3 in kvp2.Value.AsObject())
                                {
                                    switch (kvp3.Key)
                                    {
                                        case "dwSize":
                                            // dwSize is stored as sent and is not computed from
                                            // the size of the oemdev member. Keeping it consistent
                                            // with the rest of the data is up to whoever builds
                                            // the JSON.
                                            dm.oemdev.dmOEMExtra.dwSize = kvp3.Value.GetValue<int>();
                                            break;
                                        case "dwSignature":
                                            dm.oemdev.dmOEMExtra.dwSignature = kvp3.Value.GetValue<int>();
                                            break;
                                        case "dwVersion":
                                            dm.oemdev.dmOEMExtra.dwVersion = kvp3.Value.GetValue<int>();
                                            break;
                                    }
                                }
                                // This break ends the dmOEMExtra case of the outer switch. The
                                // breaks inside the inner switch only leave that inner switch, so
                                // the inner loop still goes on to the next sub-key.
                                break;
                            case "dwASMain":
                                // From here on, nearly every oemdev member is a 32-bit int read
                                // with GetValue<int>. The exceptions are the str members, which
                                // are read as strings, and the bt/reserved members, which are byte
                                // blocks. A JSON true or false is not accepted as an int here, so
                                // flag-like members must be sent as numbers such as 0 or 1.
                                dm.oemdev.dwASMain = kvp2.Value.GetValue<int>();
                                break;
                            case "dwASYellow":
                                dm.oemdev.dwASYellow = kvp2.Value.GetValue<int>();
                                break;
                            case "dwASMagenta":
                                dm.oemdev.dwASMagenta = kvp2.Value.GetValue<int>();
                                break;
                            case "dwASCyan":
                                dm.oemdev.dwASCyan = kvp2.Value.GetValue<int>();
                                break;
                            case "dwASBlack":
                                dm.oemdev.dwASBlack = kvp2.Value.GetValue<int>();
                                break;
                            case "dwASResin":
                                dm.oemdev.dwASResin = kvp2.Value.GetValue<int>();
                                break;
                            case "dwASCorrectColor":
                                dm.oemdev.dwASCorrectColor = kvp2.Value.GetValue<int>();
                                break;
                            case "dwASCorrectMono":
                                dm.oemdev.dwASCorrectMono = kvp2.Value.GetValue<int>();
                                break;
                            case "dwASCorrectOverlay":
                                dm.oemdev.dwASCorrectOverlay = kvp2.Value.GetValue<int>();
                                break;
                            case "dwASBPText":
                                dm.oemdev.dwASBPText = kvp2.Value.GetValue<int>();
                                break;
                            case "dwASBPDot":
                                dm.oemdev.dwASBPDot = kvp2.Value.GetValue<int>();
                                break;
                            case "dwASBPThreshold":
                                dm.oemdev.dwASBPThreshold = kvp2.Value.GetValue<int>();
                                break;
                            case "dwASBPDitherDegree":
                                dm.oemdev.dwASBPDitherDegree = kvp2.Value.GetValue<int>();
                                break;
                            case "dwASBPResin":
                                dm.oemdev.dwASBPResin = kvp2.Value.GetValue<int>();
                                break;
                            case "dwASBPResinOnly":
                                dm.oemdev.dwASBPResinOnly = kvp2.Value.GetValue<int>();
                                break;
                            case "dwASErase":
                                dm.oemdev.dwASErase = kvp2.Value.GetValue<int>();
                                break;
                            case "dwASFastAlignment":
                                dm.oemdev.dwASFastAlignment = kvp2.Value.GetValue<int>();
                                break;
                            case "dwASWaitRFUse":
                                dm.oemdev.dwASWaitRFUse = kvp2.Value.GetValue<int>();
                                break;
                            case "dwASWaitRFSide":
                                dm.oemdev.dwASWaitRFSide = kvp2.Value.GetValue<int>();
                                break;
                            case "dwASWaitRFPos":
                                dm.oemdev.dwASWaitRFPos = kvp2.Value.GetValue<int>();
                                break;
                            case "dwASWaitRFTime":
                                dm.oemdev.dwASWaitRFTime = kvp2.Value.GetValue<int>();
                                break;
                            case "dwASWaitICUse":
                                dm.oemdev.dwASWaitICUse = kvp2.Value.GetValue<int>();
                                break;
                            case "dwASWaitICSide":
                                dm.oemdev.dwASWaitICSide = kvp2.Value.GetValue<int>();
                                break;
                            case "dwASWaitICPos":
                                dm.oemdev.dwASWaitICPos = kvp2.Value.GetValue<int>();
                                break;
                            case "dwASWaitICTime":
                                dm.oemdev.dwASWaitICTime = kvp2.Value.GetValue<int>();
                                break;
                            case "dwASResolution":
                                dm.oemdev.dwASResolution = kvp2.Value.GetValue<int>();
                                break;
                            case "dwASAllBase":
                                dm.oemdev.dwASAllBase = kvp2.Value.GetValue<int>();
                                break;
                            case "dwASResinQuality":
                                dm.oemdev.dwASResinQuality = kvp2.Value.GetValue<int>();
                                break;
                            case "dwASResinHighQuality":
                                dm.oemdev.dwASResinHighQuality = kvp2.Value.GetValue<int>();
                                break;
                            case "dwASContrast":
                                dm.oemdev.dwASContrast = kvp2.Value.GetValue<int>();
                                break;
                            case "btAsReserved":
                                // The byte block is produced by Lib.ConvertJsonNodeToByteArray,
                                // which receives the node and the count 20. How the node is read
                                // into bytes is decided in Lib, not here. The counts passed for
                                // the byte fields are 20 here, 24 for btPrtReserved, 40 for
                                // btLamReserved, 36 for btEncReserved and 100 for reserved.
                                // Whatever array comes back replaces the member outright.
                                dm.oemdev.btAsReserved = Lib.ConvertJsonNodeToByteArray(kvp2.Value, 20);
                                break;
                            case "dwIOSupply":
                                dm.oemdev.dwIOSupply = kvp2.Value.GetValue<int>();
                                break;
                            case "dwIOTray":
                                dm.oemdev.dwIOTray = kvp2.Value.GetValue<int>();
                                break;
                            case "dwPrtUse":
                                dm.oemdev.dwPrtUse = kvp2.Value.GetValue<int>();
                                break;
                            case "dwPrtSide":
                                dm.oemdev.dwPrtSide = kvp2.Value.GetValue<int>();
                                break;
                            case "dwPrtColorFront":
                                dm.oemdev.dwPrtColorFront = kvp2.Value.GetValue<int>();
                                break;
                            case "dwPrtColorBack":
                                dm.oemdev.dwPrtColorBack = kvp2.Value.GetValue<int>();
                                break;
                            case "dwPrtFlipFront":
                                dm.oemdev.dwPrtFlipFront = kvp2.Value.GetValue<int>();
                                break;
                            case "dwPrtFlipBack":
                                dm.oemdev.dwPrtFlipBack = kvp2.Value.GetValue<int>();
                                break;
                            case "dwPrtMediaFront":
                                dm.oemdev.dwPrtMediaFront = kvp2.Value.GetValue<int>();
                                break;
                            case "dwPrtMediaBack":
                                dm.oemdev.dwPrtMediaBack = kvp2.Value.GetValue<int>();
                                break;
                            case "strPrtMediaUserFront":
                                // The user media names are the first string members of oemdev.
                                // Like dmDeviceName, they need a JSON string and are assigned
                                // without any length handling in this method.
                                dm.oemdev.strPrtMediaUserFront = kvp2.Value.GetValue<string>();
                                break;
                            case "strPrtMediaUserBack":
                                dm.oemdev.strPrtMediaUserBack = kvp2.Value.GetValue<string>();
                                break;
                            case "dwPrtRibbon":
                                dm.oemdev.dwPrtRibbon = kvp2.Value.GetValue<int>();
                                break;
                            case "dwPrtSpeed":
                                dm.oemdev.dwPrtSpeed = kvp2.Value.GetValue<int>();
                                break;
                            case "dwPrtQuality":
                                dm.oemdev.dwPrtQuality = kvp2.Value.GetValue<int>();
                                break;
                            case "dwPrtDither":
                                dm.oemdev.dwPrtDither = kvp2.Value.GetValue<int>();
                                break;
                            case "dwPrtHeatControl":
                                dm.oemdev.dwPrtHeatControl = kvp2.Value.GetValue<int>();
                                break;
                            case "dwPrtRibbonSplit":
                                dm.oemdev.dwPrtRibbonSplit = kvp2.Value.GetValue<int>();
                                break;
                            case "dwPrtAntiAliasing":
                                dm.oemdev.dwPrtAntiAliasing = kvp2.Value.GetValue<int>();
                                break;
                            case "dwPrtColorSense":
                                dm.oemdev.dwPrtColorSense = kvp2.Value.GetValue<int>();
                                break;
                            case "dwPrtOptions":
                                dm.oemdev.dwPrtOptions = kvp2.Value.GetValue<int>();
                                break;
                            case "dwPrtRetransferTemp":
                                dm.oemdev.dwPrtRetransferTemp = kvp2.Value.GetValue<int>();
                                break;
                            case "dwPrtRetransferSpeed":
                                dm.oemdev.dwPrtRetransferSpeed = kvp2.Value.GetValue<int>();
                                break;
                            case "btPrtReserved":
                                // The same converter call is used, with the count 24 for this
                                // field. The result replaces btPrtReserved in place of the
                                // caller's previous array.
                                dm.oemdev.btPrtReserved = Lib.ConvertJsonNodeToByteArray(kvp2.Value, 24);
                                break;
                            case "dwLamUse":
                                dm.oemdev.dwLamUse = kvp2.Value.GetValue<int>();
                                break;
                            case "dwLamSide":
                                dm.oemdev.dwLamSide = kvp2.Value.GetValue<int>();
                                break;
                            case "dwLamOverlay":
                                dm.oemdev.dwLamOverlay = kvp2.Value.GetValue<int>();
                                break;
                            case "btLamReserved":
                                // The count passed here is 40. Because this branch runs only when
                                // "btLamReserved" is present, the caller's existing array survives
                                // when the key is left out.
                                dm.oemdev.btLamReserved = Lib.ConvertJsonNodeToByteArray(kvp2.Value, 40);
                                break;
                            case "dwEncUse":
                                dm.oemdev.dwEncUse = kvp2.Value.GetValue<int>();
                                break;
                            case "dwEncSide":
                                dm.oemdev.dwEncSide = kvp2.Value.GetValue<int>();
                                break;
                            case "dwEncCoer":
                                dm.oemdev.dwEncCoer = kvp2.Value.GetValue<int>();
                                break;
                            case "dwEncMagRepeat":
                                dm.oemdev.dwEncMagRepeat = kvp2.Value.GetValue<int>();
                                break;
                            case "dwEncMagFlipBefore":
                                dm.oemdev.dwEncMagFlipBefore = kvp2.Value.GetValue<int>();
                                break;
                            case "dwEncMagFlipAfter":
                                dm.oemdev.dwEncMagFlipAfter = kvp2.Value.GetValue<int>();
                                break;
                            case "dwEncUseUserOption":
                                dm.oemdev.dwEncUseUserOption = kvp2.Value.GetValue<int>();
                                break;
                            case "dwEncUserHeadValue":
                                dm.oemdev.dwEncUserHeadValue = kvp2.Value.GetValue<int>();
                                break;
                            case "dwEncFormat1":
                                dm.oemdev.dwEncFormat1 = kvp2.Value.GetValue<int>();
                                break;
                            case "dwEncFormat2":
                                dm.oemdev.dwEncFormat2 = kvp2.Value.GetValue<int>();
                                break;
                            case "dwEncFormat3":
                                dm.oemdev.dwEncFormat3 = kvp2.Value.GetValue<int>();
                                break;
                            case "dwEncFormatJ":
                                dm.oemdev.dwEncFormatJ = kvp2.Value.GetValue<int>();
                                break;
                            case "dwEncDensity1":
                                dm.oemdev.dwEncDensity1 = kvp2.Value.GetValue<int>();
                                break;
                            case "dwEncDensity2":
                                dm.oemdev.dwEncDensity2 = kvp2.Value.GetValue<int>();
                                break;
                            case "dwEncDensity3":
                                dm.oemdev.dwEncDensity3 = kvp2.Value.GetValue<int>();
                                break;
                            case "dwEncDensityJ":
                                dm.oemdev.dwEncDensityJ = kvp2.Value.GetValue<int>();
                                break;
                            case "dwEncOption1":
                                dm.oemdev.dwEncOption1 = kvp2.Value.GetValue<int>();
                                break;
                            case "dwEncOption2":
                                dm.oemdev.dwEncOption2 = kvp2.Value.GetValue<int>();
                                break;
                            case "dwEncOption3":
                                dm.oemdev.dwEncOption3 = kvp2.Value.GetValue<int>();
                                break;
                            case "dwEncOptionJ":
                                dm.oemdev.dwEncOptionJ = kvp2.Value.GetValue<int>();
                                break;
                            case "strEncTrack1":
                                // The track strings are copied verbatim. This method does not
                                // check their characters or lengths, so any such rules are applied
                                // later or not at all.
                                dm.oemdev.strEncTrack1 = kvp2.Value.GetValue<string>();
                                break;
                            case "strEncTrack2":
                                dm.oemdev.strEncTrack2 = kvp2.Value.GetValue<string>();
                                break;
                            case "strEncTrack3":
                                dm.oemdev.strEncTrack3 = kvp2.Value.GetValue<string>();
                                break;
                            case "strEncJISTrack":
                                dm.oemdev.strEncJISTrack = kvp2.Value.GetValue<string>();
                                break;
                            case "strEncMSST1":
                                dm.oemdev.strEncMSST1 = kvp2.Value.GetValue<string>();
                                break;
                            case "strEncMSST2":
                                dm.oemdev.strEncMSST2 = kvp2.Value.GetValue<string>();
                                break;
                            case "strEncMSST3":
                                dm.oemdev.strEncMSST3 = kvp2.Value.GetValue<string>();
                                break;
                            case "strEncMSSTJ":
                                dm.oemdev.strEncMSSTJ = kvp2.Value.GetValue<string>();
                                break;
                            case "strEncMSET1":
                                dm.oemdev.strEncMSET1 = kvp2.Value.GetValue<string>();
                                break;
                            case "strEncMSET2":
                                dm.oemdev.strEncMSET2 = kvp2.Value.GetValue<string>();
                                break;
                            case "strEncMSET3":
                                dm.oemdev.strEncMSET3 = kvp2.Value.GetValue<string>();
                                break;
                            case "strEncMSETJ":
                                dm.oemdev.strEncMSETJ = kvp2.Value.GetValue<string>();
                                break;
                            case "dwEncJISOption":
                                // dwEncJISOption is read as int, as the other dwEnc members are,
                                // even though it sits among the string members.
                                dm.oemdev.dwEncJISOption = kvp2.Value.GetValue<int>();
                                break;
                            case "btEncReserved":
                                // The count passed here is 36, and the result replaces
                                // btEncReserved.
                                dm.oemdev.btEncReserved = Lib.ConvertJsonNodeToByteArray(kvp2.Value, 36);
                                break;
                            case "reserved":
                                // The final catch-all block has the largest count, 100. It is
                                // filled only when the JSON names "reserved" directly inside
                                // "oemdev". A "reserved" key at the top level or inside "devmode"
                                // matches nothing and is ignored.
                                dm.oemdev.reserved = Lib.ConvertJsonNodeToByteArray(kvp2.Value, 100);
                                break;
                        }
                    }
                }
            }

            // Every path that reaches this line returns true, including an empty JSON object or
            // one with no recognised keys, where dm is left untouched. The only other outcome is
            // an exception thrown earlier, so callers cannot tell "nothing applied" from
            // "everything applied" by the return value.
            return true;
        }
    }
}
