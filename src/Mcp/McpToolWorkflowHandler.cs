/*
 * Turns one high-level MCP tool call into a series of low-level SDK requests, runs each through
 * the caller's execute delegate, and folds their results into one response. Handle sends image
 * drawing and the RF repeat test to their own handlers, and looks up every other tool name in a
 * fixed step table whose arguments GetStepArguments builds. Each executed step is recorded twice:
 * as a summary in a steps array, and as renumbered function results in a combined envelope.
 * CreateWorkflowMessage then reads that envelope to write a completed or failed message before
 * responseMapper converts it. Steps run in order, and a failing step stops the rest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace TelriRio.Mcp
{
    /// <summary>
    /// Per-call data lives only in locals: each call builds its own combined envelope and step
    /// arrays, and the only instance fields are the two mappers set in the constructor.
    /// </summary>
    public sealed class McpToolWorkflowHandler
    {
        /// <summary>
        /// Longest image string, in characters, sent in one envelope; anything longer is split into
        /// chunks of this size, e.g. 70000 characters become 32768 + 32768 + 4464.
        /// </summary>
        private const int ImageDataChunkSize = 32 * 1024;
        /// <summary>
        /// Local files larger than 10 MiB (10485760 bytes) are not inlined; the path text is then
        /// passed on unchanged.
        /// </summary>
        private const long MaxLocalImageFileBytes = 10L * 1024 * 1024;
        /// <summary>
        /// Flag values returned by ReadDeviceType; All is the bitwise OR of USB and network, 0x01 |
        /// 0x02 = 0x03, and the cloud flag lies outside that value.
        /// </summary>
        private const int SmartDeviceListUsb = 0x01;
        private const int SmartDeviceListNetwork = 0x02;
        private const int SmartDeviceListAll = SmartDeviceListUsb | SmartDeviceListNetwork;
        private const int SmartDeviceListCloud = 0x10;
        /// <summary>
        /// Upper bounds ReadAliasInt enforces for repeatCount and cardCount; both default to 1 and
        /// have a minimum of 1.
        /// </summary>
        private const int MaxRfRepeatCount = 100;
        private const int MaxRfCardCount = 50;
        /// <summary>
        /// Block used by the default RF commands when none is given; ReadAliasInt allows 0 to 255,
        /// so the value always fits the two hex digits that BuildDefaultRfTransmitSteps writes.
        /// </summary>
        private const int DefaultRfBlock = 4;
        /// <summary>
        /// Used when writeData is absent; it has the 32 hex characters ReadWriteData requires, and
        /// it still runs through NormalizeHex like supplied data.
        /// </summary>
        private const string DefaultRfWriteData = "31323334353637383930313233343536";
        /// <summary>
        /// Builds each low-level SDK request from a tool name, an argument array and a request id.
        /// </summary>
        private readonly McpSdkRequestMapper requestMapper;
        /// <summary>
        /// Converts the combined envelope into the MCP result, whose StructuredContent each handler
        /// then extends.
        /// </summary>
        private readonly McpSdkResponseMapper responseMapper;

        /// <summary>
        /// Both mappers are required; null throws ArgumentNullException here rather than on the
        /// first tool call.
        /// </summary>
        public McpToolWorkflowHandler(McpSdkRequestMapper requestMapper, McpSdkResponseMapper responseMapper)
        {
            this.requestMapper = requestMapper ?? throw new ArgumentNullException("requestMapper");
            this.responseMapper = responseMapper ?? throw new ArgumentNullException("responseMapper");
        }

        /// <summary>
        /// Two special tool names return at once from their own handlers; every other name runs its
        /// registered sequence step by step. Step i gets request id NumericRequestId + i, so a
        /// two-step workflow with id 40 sends ids 40 and 41. The confirmation check runs for each
        /// step just before it executes, so a step needing confirmation throws only after any
        /// earlier steps have run. Unregistered names throw from GetToolSequence before anything
        /// executes.
        /// </summary>
        public McpCallToolResult Handle(McpToolCallRequest request, Func<McpSdkRequest, Protocol.SdkResponseEnvelope> execute)
        {
            if (request == null) throw new ArgumentNullException("request");
            if (execute == null) throw new ArgumentNullException("execute");
            if (request.ToolName == "smart_draw_image") return HandleDrawImage(request, execute);
            if (request.ToolName == "smart_rf_repeat_test") return HandleRfRepeatTest(request, execute);

            string[] sequence = GetToolSequence(request);
            // Starts empty and collects every step's results; its message is set only after the
            // loop, from those results.
            Protocol.SdkResponseEnvelope combined = new Protocol.SdkResponseEnvelope("smart", request.NumericRequestId, string.Empty);
            JsonArray steps = new JsonArray();
            for (int i = 0; i < sequence.Length; i++)
            {
                McpSdkRequest sdkRequest = requestMapper.BuildTargetedRequest(sequence[i], GetStepArguments(request, sequence[i]), request.NumericRequestId + i);
                if (sdkRequest.Safety == McpToolSafety.RequiresConfirmation && !request.Confirmed)
                {
                    throw new InvalidOperationException("MCP workflow step requires confirmation: " + sdkRequest.Tool.ToolName);
                }

                Protocol.SdkResponseEnvelope sdkResponse = execute(sdkRequest);
                AppendStep(combined, steps, i, sdkRequest, sdkResponse);
                // Stops at the first step with any failed result, so later steps never run; the
                // failed step is already recorded. A response with no results does not count as a
                // failure here.
                if (sdkResponse.Results.Any(result => !result.Success))
                {
                    break;
                }
            }

            // The message is derived after all steps, so it reflects a failure in any step, not
            // only the last one.
            combined.SetMessage(CreateWorkflowMessage(request.ToolName, combined));
            McpCallToolResult result = responseMapper.Map(combined);
            result.StructuredContent.Add("workflow", request.ToolName);
            result.StructuredContent.Add("steps", steps);
            // Only smart_read_status adds a decoded status block; smart_check_printer runs the
            // same SmartGetStatus step without decoding.
            if (request.ToolName == "smart_read_status")
            {
                result.StructuredContent.Add("status_decode", CreateStatusDecode(request, combined));
            }

            return result;
        }

        /// <summary>
        /// For each card, the card is optionally fed and moved to the RF position. Each repeat then
        /// powers RF on, sends the mode's commands and powers off, and the card is optionally
        /// ejected after its repeats. Every argument is read and validated before any step
        /// executes, so a bad value throws before any request is sent. A failed step sets
        /// stopWorkflow, which ends all remaining loops at once, power-off and eject included.
        /// Example: 2 cards, 3 repeats, mifare default mode, move and eject on gives 2 + 3 × 7 + 1
        /// = 24 steps per card, 48 in all.
        /// </summary>
        private McpCallToolResult HandleRfRepeatTest(McpToolCallRequest request, Func<McpSdkRequest, Protocol.SdkResponseEnvelope> execute)
        {
            // Confirmation is required once, up front, for the whole test, unlike Handle, which
            // checks each step.
            if (!request.Confirmed)
            {
                throw new InvalidOperationException("smart_rf_repeat_test requires confirmed=true before executing physical/RF operations.");
            }

            int repeatCount = ReadAliasInt(request.Arguments, "repeatCount", "repeat_count", 1, 1, MaxRfRepeatCount, "smart_rf_repeat_test");
            int cardCount = ReadAliasInt(request.Arguments, "cardCount", "card_count", 1, 1, MaxRfCardCount, "smart_rf_repeat_test");
            // ReadAliasInt only narrows the range to 3..6; the next check rejects 4 and 5, leaving
            // 3 or 6.
            int rfPosition = ReadAliasInt(request.Arguments, "rfPosition", "rf_position", 3, 3, 6, "smart_rf_repeat_test");
            if (rfPosition != 3 && rfPosition != 6)
            {
                throw new InvalidOperationException("smart_rf_repeat_test rfPosition/rf_position must be 3 or 6.");
            }

            bool moveCard = ReadAliasBool(request.Arguments, "moveCard", "move_card", true);
            bool ejectEachCard = ReadAliasBool(request.Arguments, "ejectEachCard", "eject_each_card", true);
            // A supplied transmitData turns an omitted mode into customTransmit in ReadRfTestMode,
            // so the transmit arguments must be read before the mode.
            JsonArray transmitArguments = ReadTransmitArguments(request.Arguments);
            bool customTransmitSupplied = transmitArguments != null;
            string rfTestMode = ReadRfTestMode(request.Arguments, customTransmitSupplied);
            string profile = ReadRfProfile(request.Arguments);
            // profile keeps the caller's value for the result; selectedProfile is the resolved
            // value that command building uses.
            string selectedProfile = ResolveRfProfile(profile);
            int block = ReadAliasInt(request.Arguments, "block", "block", DefaultRfBlock, 0, 255, "smart_rf_repeat_test");
            bool writeDataSupplied;
            string writeData = ReadWriteData(request.Arguments, out writeDataSupplied);
            // Built only in default mode; other modes get an empty list, so the command loop below
            // does nothing for them.
            RfTransmitStep[] defaultSteps = rfTestMode == "default" ? BuildDefaultRfTransmitSteps(selectedProfile, block, writeData) : new RfTransmitStep[0];
            // These two checks tie the mode to transmitData: an explicit customTransmit needs
            // data, and data given with an explicit default or powerOnly mode is rejected rather
            // than ignored.
            if (rfTestMode == "customTransmit" && transmitArguments == null)
            {
                throw new InvalidOperationException("smart_rf_repeat_test rfTestMode/rf_test_mode customTransmit requires transmitData/transmit_data.");
            }

            if (rfTestMode != "customTransmit" && transmitArguments != null)
            {
                throw new InvalidOperationException("smart_rf_repeat_test transmitData/transmit_data requires rfTestMode/rf_test_mode customTransmit, or omit rfTestMode to preserve custom transmit behavior.");
            }

            // Gains results only as steps run; each ExecuteRfWorkflowStep call appends its results
            // here.
            Protocol.SdkResponseEnvelope combined = new Protocol.SdkResponseEnvelope("smart", request.NumericRequestId, string.Empty);
            JsonArray steps = new JsonArray();
            JsonArray cards = new JsonArray();
            // One counter for every step of every card; it numbers the step summaries and offsets
            // request ids, so ids do not repeat within the test.
            int stepIndex = 0;
            bool stopWorkflow = false;

            for (int cardIndex = 1; cardIndex <= cardCount && !stopWorkflow; cardIndex++)
            {
                JsonArray cardSteps = new JsonArray();
                JsonArray repeats = new JsonArray();
                // Starts as a success: success becomes false only when one of this card's steps
                // fails, and completed_repeats counts only repeats that fully passed.
                JsonObject cardSummary = new JsonObject
                {
                    { "index", cardIndex },
                    { "success", true },
                    { "completed_repeats", 0 },
                    { "steps", cardSteps },
                    { "repeats", repeats }
                };
                cards.Add(cardSummary);

                // With moveCard false, no feed or move step is sent and the repeats begin at once.
                if (moveCard)
                {
                    if (!ExecuteRfWorkflowStep(request, execute, combined, steps, cardSteps, ref stepIndex, "smart_card_in", new JsonArray(), cardIndex, null, "card_in"))
                    {
                        cardSummary["success"] = false;
                        stopWorkflow = true;
                    }

                    // The move is skipped once feeding has failed; its single argument is the RF
                    // position, 3 or 6, read above.
                    if (!stopWorkflow && !ExecuteRfWorkflowStep(request, execute, combined, steps, cardSteps, ref stepIndex, "smart_card_move", new JsonArray(rfPosition), cardIndex, null, "move_to_rf"))
                    {
                        cardSummary["success"] = false;
                        stopWorkflow = true;
                    }
                }

                // The loop condition rechecks stopWorkflow, so a failure in any repeat ends this
                // card and, through the outer condition, all later cards.
                for (int repeatIndex = 1; repeatIndex <= repeatCount && !stopWorkflow; repeatIndex++)
                {
                    JsonArray repeatSteps = new JsonArray();
                    JsonObject repeatSummary = new JsonObject
                    {
                        { "index", repeatIndex },
                        { "success", true },
                        { "steps", repeatSteps }
                    };
                    repeats.Add(repeatSummary);

                    if (!ExecuteRfWorkflowStep(request, execute, combined, steps, repeatSteps, ref stepIndex, "smart_rf_power_on", new JsonArray(), cardIndex, repeatIndex, "rf_power_on"))
                    {
                        repeatSummary["success"] = false;
                        cardSummary["success"] = false;
                        stopWorkflow = true;
                    }

                    // Custom mode clones the transmit arguments on each use, so every step gets
                    // its own nodes, which can be attached to a new parent.
                    if (!stopWorkflow && rfTestMode == "customTransmit" && !ExecuteRfWorkflowStep(request, execute, combined, steps, repeatSteps, ref stepIndex, "smart_rf_transmit", CloneArguments(transmitArguments), cardIndex, repeatIndex, "rf_transmit"))
                    {
                        repeatSummary["success"] = false;
                        cardSummary["success"] = false;
                        stopWorkflow = true;
                    }

                    // powerOnly matches neither transmit branch, so each of its repeats is just
                    // power on and power off.
                    if (!stopWorkflow && rfTestMode == "default")
                    {
                        for (int commandIndex = 0; commandIndex < defaultSteps.Length && !stopWorkflow; commandIndex++)
                        {
                            RfTransmitStep commandStep = defaultSteps[commandIndex];
                            // AddStepMetadata merges these keys into the step summary, so they
                            // appear in both the flat and the per-repeat step lists.
                            JsonObject commandMetadata = new JsonObject
                            {
                                { "profile", selectedProfile },
                                { "block", block },
                                { "command", commandStep.Command }
                            };
                            // The read-back step is only marked: its response data is not compared
                            // with writeData, so verification is reported as inconclusive, with
                            // the expected bytes alongside.
                            if (commandStep.IsReadBack)
                            {
                                commandMetadata.Add("read_back_verification", "inconclusive");
                                commandMetadata.Add("read_back_note", "SDK response shape is not parsed by this workflow, so read data is not directly comparable here.");
                                commandMetadata.Add("expected_write_data", writeData);
                            }

                            if (!ExecuteRfWorkflowStep(request, execute, combined, steps, repeatSteps, ref stepIndex, "smart_rf_transmit", commandStep.Arguments, cardIndex, repeatIndex, commandStep.Phase, commandMetadata))
                            {
                                repeatSummary["success"] = false;
                                cardSummary["success"] = false;
                                stopWorkflow = true;
                            }
                        }
                    }

                    if (!stopWorkflow && !ExecuteRfWorkflowStep(request, execute, combined, steps, repeatSteps, ref stepIndex, "smart_rf_power_off", new JsonArray(), cardIndex, repeatIndex, "rf_power_off"))
                    {
                        repeatSummary["success"] = false;
                        cardSummary["success"] = false;
                        stopWorkflow = true;
                    }

                    // completed_repeats advances only after power-off succeeds, so a failure
                    // during repeat 3 leaves it at 2.
                    if (!stopWorkflow)
                    {
                        cardSummary["completed_repeats"] = repeatIndex;
                    }
                }

                // Ejection is skipped after any failure, and with ejectEachCard false no card_out
                // step is sent for any card.
                if (!stopWorkflow && ejectEachCard && !ExecuteRfWorkflowStep(request, execute, combined, steps, cardSteps, ref stepIndex, "smart_card_out", new JsonArray(), cardIndex, null, "card_out"))
                {
                    cardSummary["success"] = false;
                    stopWorkflow = true;
                }
            }

            // The result echoes every resolved argument, defaults included;
            // custom_transmit_supplied and transmit_data_supplied both come from the same null
            // test, so they always agree.
            combined.SetMessage(CreateWorkflowMessage(request.ToolName, combined));
            McpCallToolResult result = responseMapper.Map(combined);
            result.StructuredContent.Add("workflow", request.ToolName);
            result.StructuredContent.Add("repeat_count", repeatCount);
            result.StructuredContent.Add("card_count", cardCount);
            result.StructuredContent.Add("rf_position", rfPosition);
            result.StructuredContent.Add("move_card", moveCard);
            result.StructuredContent.Add("eject_each_card", ejectEachCard);
            result.StructuredContent.Add("rf_test_mode", rfTestMode);
            result.StructuredContent.Add("profile", profile);
            result.StructuredContent.Add("resolved_profile", selectedProfile);
            result.StructuredContent.Add("block", block);
            result.StructuredContent.Add("write_data", writeData);
            result.StructuredContent.Add("write_data_supplied", writeDataSupplied);
            result.StructuredContent.Add("write_data_defaulted", !writeDataSupplied);
            result.StructuredContent.Add("custom_transmit_supplied", customTransmitSupplied);
            result.StructuredContent.Add("transmit_data_supplied", transmitArguments != null);
            result.StructuredContent.Add("cards", cards);
            result.StructuredContent.Add("steps", steps);
            return result;
        }

        /// <summary>
        /// A single executed step, though its request may carry several chunk envelopes; an SDK
        /// failure does not throw but shows in the step summary and the message.
        /// </summary>
        private McpCallToolResult HandleDrawImage(McpToolCallRequest request, Func<McpSdkRequest, Protocol.SdkResponseEnvelope> execute)
        {
            // Argument errors throw here, before execute is called.
            McpSdkRequest sdkRequest = BuildDrawImageRequest(request);
            Protocol.SdkResponseEnvelope combined = new Protocol.SdkResponseEnvelope("smart", request.NumericRequestId, string.Empty);
            JsonArray steps = new JsonArray();
            Protocol.SdkResponseEnvelope sdkResponse = execute(sdkRequest);
            AppendStep(combined, steps, 0, sdkRequest, sdkResponse);
            combined.SetMessage(CreateWorkflowMessage(request.ToolName, combined));
            McpCallToolResult result = responseMapper.Map(combined);
            result.StructuredContent.Add("workflow", request.ToolName);
            result.StructuredContent.Add("steps", steps);
            return result;
        }

        /// <summary>
        /// Giving scale or align, even only one of them, selects SmartDrawImage2 with nine
        /// arguments and the image at index 8; otherwise SmartDrawImage takes seven, with the image
        /// at index 6. An omitted partner value falls back through ReadScale or ReadAlign to best
        /// or middleCenter. x, y, width and height default to 100, 200, 300 and 400; x and y may be
        /// 0, while width and height must be at least 1.
        /// </summary>
        private static McpSdkRequest BuildDrawImageRequest(McpToolCallRequest request)
        {
            string imageData = NormalizeImageData(ReadRequiredString(request.Arguments, "imageData", "smart_draw_image"));
            string scale = ReadString(request.Arguments, "scale", string.Empty);
            string align = ReadString(request.Arguments, "align", string.Empty);
            bool usesDrawImage2Arguments = !string.IsNullOrWhiteSpace(scale) || !string.IsNullOrWhiteSpace(align);
            string sdkFunction = usesDrawImage2Arguments ? "SmartDrawImage2" : "SmartDrawImage";
            int x = ReadInt(request.Arguments, "x", 100, 0);
            int y = ReadInt(request.Arguments, "y", 200, 0);
            int width = ReadInt(request.Arguments, "width", 300, 1);
            int height = ReadInt(request.Arguments, "height", 400, 1);
            JsonArray arguments;
            if (usesDrawImage2Arguments)
            {
                arguments = new JsonArray
                {
                    ReadPage(request.Arguments),
                    ReadPanel(request.Arguments),
                    x,
                    y,
                    width,
                    height,
                    ReadScale(request.Arguments),
                    ReadAlign(request.Arguments),
                    imageData
                };
            }
            else
            {
                arguments = new JsonArray
                {
                    ReadPage(request.Arguments),
                    ReadPanel(request.Arguments),
                    x,
                    y,
                    width,
                    height,
                    imageData
                };
            }
            Protocol.SdkRequestEnvelope[] envelopes = BuildDrawImageEnvelopes(request.NumericRequestId, sdkFunction, arguments, usesDrawImage2Arguments ? 8 : 6, usesDrawImage2Arguments);
            // When the image was chunked, the first envelope names SmartDrawImageCompat, so the
            // tool definition reports that function instead of sdkFunction.
            string firstFunctionName = envelopes[0].Functions[0].Name;
            return new McpSdkRequest(
                new McpToolDefinition(request.ToolName, firstFunctionName, McpSdkEndpoint.Smart, McpToolSafety.NoConfirmation, true, string.Empty),
                envelopes);
        }

        /// <summary>
        /// Turns a local image path into a data URI and leaves all other input as given. Inline
        /// data, paths that do not exist, unknown extensions, files over 10 MiB and read errors all
        /// return the input unchanged. Example: a 2 KB file logo.png becomes
        /// "data:image/png;base64," followed by its Base64 text.
        /// </summary>
        private static string NormalizeImageData(string imageData)
        {
            if (string.IsNullOrWhiteSpace(imageData) || IsInlineImageData(imageData))
            {
                return imageData;
            }

            string path = ReadLocalFilePath(imageData);
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                return imageData;
            }

            string mimeType = GetImageMimeType(path);
            if (string.IsNullOrWhiteSpace(mimeType))
            {
                return imageData;
            }

            try
            {
                // The size is checked before reading, so an oversized file is never loaded into
                // memory.
                FileInfo fileInfo = new FileInfo(path);
                if (fileInfo.Length > MaxLocalImageFileBytes)
                {
                    return imageData;
                }

                byte[] bytes = File.ReadAllBytes(path);
                return "data:" + mimeType + ";base64," + Convert.ToBase64String(bytes);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is NotSupportedException)
            {
                // Reached only for I/O, permission or unsupported-path errors; any other exception
                // leaves the method.
                return imageData;
            }
        }

        /// <summary>
        /// Case-insensitive: ";base64," anywhere or a data: prefix counts as inline, and the prefix
        /// test alone also covers data URIs without base64.
        /// </summary>
        private static bool IsInlineImageData(string imageData)
        {
            return imageData.IndexOf(";base64,", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   imageData.StartsWith("data:", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// An absolute file URI becomes its local path, and a drive-letter path also parses as one.
        /// Any other absolute URI, such as http, yields an empty string, which NormalizeImageData
        /// treats as no file. Text that is not an absolute URI, like a relative path, is returned
        /// as is, and File.Exists resolves it against the working directory.
        /// </summary>
        private static string ReadLocalFilePath(string imageData)
        {
            Uri uri;
            if (Uri.TryCreate(imageData, UriKind.Absolute, out uri))
            {
                if (!uri.IsFile)
                {
                    return string.Empty;
                }

                return uri.LocalPath;
            }

            return imageData;
        }

        /// <summary>
        /// The extension decides the MIME type, case-insensitively, e.g. PHOTO.JPEG gives
        /// image/jpeg; an empty result tells NormalizeImageData not to inline the file.
        /// </summary>
        private static string GetImageMimeType(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".bmp":
                    return "image/bmp";
                case ".gif":
                    return "image/gif";
                case ".jpg":
                case ".jpeg":
                    return "image/jpeg";
                case ".png":
                    return "image/png";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// A small image goes out as one envelope with total 1 and index 1, calling functionName
        /// with the arguments as built. A larger one switches to SmartDrawImageCompat and sends
        /// ceil(length / 32768) envelopes. These share requestId, carry the total and a 1-based
        /// index, and each holds its own copy of the arguments with only the image slot replaced by
        /// its slice.
        /// </summary>
        private static Protocol.SdkRequestEnvelope[] BuildDrawImageEnvelopes(int requestId, string functionName, JsonArray arguments, int imageArgumentIndex, bool usesDrawImage2Arguments)
        {
            // ToString on a string value yields the text itself, so Length counts the characters
            // of the image string.
            string imageData = arguments[imageArgumentIndex].ToString();
            if (imageData.Length <= ImageDataChunkSize)
            {
                return new[]
                {
                    new Protocol.SdkRequestEnvelope(
                        "smart",
                        requestId,
                        1,
                        1,
                        new[] { new Protocol.SdkFunctionCall("func0", functionName, arguments) })
                };
            }

            const string compatibilityFunctionName = "SmartDrawImageCompat";
            // The compat function always takes the nine-argument DrawImage2 layout. When the
            // caller used the plain form, the first six values are copied and the default scale
            // ("best" -> 0) and align ("middleCenter" -> 17) are put at indexes 6 and 7. In that
            // case the image sits at index 8 too.
            JsonArray compatibilityArguments = usesDrawImage2Arguments
                ? arguments
                : new JsonArray
                {
                    arguments[0] == null ? null : JsonNode.Parse(arguments[0].ToJsonString()),
                    arguments[1] == null ? null : JsonNode.Parse(arguments[1].ToJsonString()),
                    arguments[2] == null ? null : JsonNode.Parse(arguments[2].ToJsonString()),
                    arguments[3] == null ? null : JsonNode.Parse(arguments[3].ToJsonString()),
                    arguments[4] == null ? null : JsonNode.Parse(arguments[4].ToJsonString()),
                    arguments[5] == null ? null : JsonNode.Parse(arguments[5].ToJsonString()),
                    ReadScale(new JsonObject()),
                    ReadAlign(new JsonObject()),
                    imageData
                };

            // For DrawImage2 requests the image already sits at index 8. The plain layout is
            // widened above so that its image moves to index 8.
            int compatibilityImageArgumentIndex = usesDrawImage2Arguments ? imageArgumentIndex : 8;

            // Ceiling division: 70000 characters give (70000 + 32767) / 32768 = 3 chunks.
            int totalChunks = (imageData.Length + ImageDataChunkSize - 1) / ImageDataChunkSize;
            Protocol.SdkRequestEnvelope[] envelopes = new Protocol.SdkRequestEnvelope[totalChunks];
            for (int chunkIndex = 0; chunkIndex < totalChunks; chunkIndex++)
            {
                // Each chunk needs its own copy: assigning a slice into a shared array would
                // overwrite earlier chunks, and a node held by one envelope's array cannot join
                // another.
                JsonArray chunkArguments = CloneArguments(compatibilityArguments);
                int offset = chunkIndex * ImageDataChunkSize;
                // The last chunk takes the remainder; for 70000 characters that is offset 65536
                // and count 4464.
                int count = Math.Min(ImageDataChunkSize, imageData.Length - offset);
                chunkArguments[compatibilityImageArgumentIndex] = imageData.Substring(offset, count);
                envelopes[chunkIndex] = new Protocol.SdkRequestEnvelope(
                    "smart",
                    requestId,
                    totalChunks,
                    chunkIndex + 1,
                    new[] { new Protocol.SdkFunctionCall("func0", compatibilityFunctionName, chunkArguments) });
            }

            return envelopes;
        }

        /// <summary>
        /// Maps each registered workflow to the low-level tools it runs, in order. Without a
        /// target, smart_prepare_printer only lists devices; with one, it opens the device and then
        /// reads status. Any other name throws before a step runs.
        /// </summary>
        private static string[] GetToolSequence(McpToolCallRequest request)
        {
            switch (request.ToolName)
            {
                case "smart_prepare_printer":
                    if (!HasPreparePrinterTarget(request))
                    {
                        return new[]
                        {
                            "smart_get_device_list"
                        };
                    }

                    return new[]
                    {
                        "smart_open_device",
                        "smart_get_status"
                    };
                case "smart_read_status":
                    return new[]
                    {
                        "smart_get_status"
                    };
                case "smart_check_ribbon":
                    return new[]
                    {
                        "smart_get_ribbon_info",
                        "smart_get_ribbon_remain"
                    };
                case "smart_print_card":
                    return new[]
                    {
                        "smart_dcl_print",
                        "smart_do_print"
                    };
                case "smart_check_printer":
                    return new[]
                    {
                        "smart_get_status"
                    };
                case "smart_feed_card":
                    return new[]
                    {
                        "smart_card_in"
                    };
                case "smart_eject_card":
                    return new[]
                    {
                        "smart_card_out"
                    };
                case "smart_move_card":
                    return new[]
                    {
                        "smart_card_move"
                    };
                default:
                    throw new InvalidOperationException("MCP workflow is not registered: " + request.ToolName);
            }
        }

        /// <summary>
        /// Builds one step's argument array from the friendly arguments where a mapping exists;
        /// every other step, such as smart_card_in for smart_feed_card, gets a deep copy of the
        /// caller's raw SdkArguments. Device discovery defaults to USB only, while opening defaults
        /// to all connection types through BuildPreparePrinterOpenArguments.
        /// </summary>
        private static JsonArray GetStepArguments(McpToolCallRequest request, string lowLevelToolName)
        {
            if (request.ToolName == "smart_prepare_printer" && lowLevelToolName == "smart_open_device")
            {
                return BuildPreparePrinterOpenArguments(request);
            }

            if (request.ToolName == "smart_prepare_printer" && lowLevelToolName == "smart_get_device_list")
            {
                return new JsonArray(ReadConnectOpt(request.Arguments, "usb"));
            }

            if (request.ToolName == "smart_prepare_printer" && lowLevelToolName == "smart_get_status")
            {
                return new JsonArray();
            }

            if (request.ToolName == "smart_print_card" && lowLevelToolName == "smart_dcl_print")
            {
                return new JsonArray(ReadPrintSide(request.Arguments));
            }

            if (request.ToolName == "smart_print_card" && lowLevelToolName == "smart_do_print")
            {
                return new JsonArray();
            }

            if (request.ToolName == "smart_move_card" && lowLevelToolName == "smart_card_move")
            {
                return new JsonArray(ReadMovePosition(request));
            }

            return CloneArguments(request.SdkArguments);
        }

        /// <summary>
        /// Only the last successful SmartGetStatus result is decoded. If the status step failed or
        /// returned nothing, the raw value is empty and "active" stays empty.
        /// </summary>
        private static JsonObject CreateStatusDecode(McpToolCallRequest request, Protocol.SdkResponseEnvelope response)
        {
            Protocol.SdkFunctionResult statusResult = response.Results.LastOrDefault(item => item.FunctionName == "SmartGetStatus" && item.Success);
            string rawStatus = statusResult == null ? string.Empty : statusResult.Data;
            // An unsupported model argument throws from NormalizeStatusModel here, after the
            // workflow steps have already executed.
            string requestedModel = ReadString(request.Arguments, "model", "auto");
            string model = ResolveStatusModel(requestedModel, rawStatus);
            JsonArray active = new JsonArray();
            // Tokens are split on spaces, commas, semicolons, tabs and line breaks; text made only
            // of separators, such as ",;", yields no tokens and is then kept whole.
            string[] tokens = (rawStatus ?? string.Empty).Split(new[] { ' ', ',', ';', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length == 0 && !string.IsNullOrWhiteSpace(rawStatus))
            {
                tokens = new[] { rawStatus.Trim() };
            }

            if (tokens.Length > 0)
            {
                DecodeStatusFields(active, model, tokens);
            }

            return new JsonObject
            {
                { "model", model },
                { "model_source", string.Equals(requestedModel, "auto", StringComparison.OrdinalIgnoreCase) ? "auto" : "argument" },
                { "dev_code", GetDevCodeName(model) },
                { "raw", rawStatus },
                { "active", active }
            };
        }

        /// <summary>
        /// An explicit model wins. With auto, two or more tokens give smart81 and fewer give
        /// smart51, so "A B" resolves to smart81 and an empty status to smart51.
        /// </summary>
        private static string ResolveStatusModel(string requestedModel, string rawStatus)
        {
            string normalized = NormalizeStatusModel(requestedModel);
            if (normalized != "auto")
            {
                return normalized;
            }

            string[] tokens = (rawStatus ?? string.Empty).Split(new[] { ' ', ',', ';', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            return tokens.Length >= 2 ? "smart81" : "smart51";
        }

        private static string NormalizeStatusModel(string model)
        {
            // Case, outer spaces, hyphens and underscores are ignored, so "Smart-81H" and "81h"
            // both become smart81; null counts as auto.
            string normalized = (model ?? "auto").Trim().ToLowerInvariant().Replace("-", string.Empty).Replace("_", string.Empty);
            switch (normalized)
            {
                case "auto":
                case "":
                    return "auto";
                case "30":
                case "50":
                case "smart30":
                case "smart50":
                    return "smart50";
                case "31":
                case "51":
                case "smart31":
                case "smart51":
                    return "smart51";
                case "32":
                case "52":
                case "smart32":
                case "smart52":
                    return "smart52";
                case "81":
                case "smart81":
                case "81h":
                case "smart81h":
                    return "smart81";
                default:
                    throw new InvalidOperationException("Unsupported smart_read_status model: " + model);
            }
        }

        /// <summary>
        /// Names the status enum used for decoding; smart51 and any unmatched value share the last
        /// branch.
        /// </summary>
        private static string GetDevCodeName(string model)
        {
            switch (model)
            {
                case "smart50":
                    return "DevCode50.StatusCode";
                case "smart52":
                    return "DevCode52.StatusCode";
                case "smart81":
                    return "DevCode81.StatusCode";
                case "smart51":
                default:
                    return "DevCode51.StatusCode";
            }
        }

        /// <summary>
        /// Each model reads a fixed number of leading tokens: smart50 and smart51 decode only the
        /// first, with no prefix filter, smart52 up to four and smart81 up to two. Extra tokens are
        /// ignored, and a missing later token just skips its field. Each field passes its register
        /// prefixes, so only names belonging to that register are matched.
        /// </summary>
        private static void DecodeStatusFields(JsonArray active, string model, string[] fields)
        {
            switch (model)
            {
                case "smart50":
                    AddActiveStatus(active, "status", fields[0], typeof(SMART.DevCode.DevCode50.StatusCode));
                    break;
                case "smart52":
                    AddActiveStatus(active, "ms1", fields[0], typeof(SMART.DevCode.DevCode52.StatusCode), "SX2PS_M1_", "SX2PS_S1_");
                    if (fields.Length > 1) AddActiveStatus(active, "ms2", fields[1], typeof(SMART.DevCode.DevCode52.StatusCode), "SX2PS_M2_", "SX2PS_S2_");
                    if (fields.Length > 2) AddActiveStatus(active, "ef1", fields[2], typeof(SMART.DevCode.DevCode52.StatusCode), "SX2PS_E1_", "SX2PS_F1_");
                    if (fields.Length > 3) AddActiveStatus(active, "ef2", fields[3], typeof(SMART.DevCode.DevCode52.StatusCode), "SX2PS_E2_", "SX2PS_F2_");
                    break;
                case "smart81":
                    AddActiveStatus(active, "ms", fields[0], typeof(SMART.DevCode.DevCode81.StatusCode), "S81PS_M_", "S81PS_S_");
                    if (fields.Length > 1) AddActiveStatus(active, "ef", fields[1], typeof(SMART.DevCode.DevCode81.StatusCode), "S81PS_E_", "S81PS_F_");
                    break;
                default:
                    AddActiveStatus(active, "status", fields[0], typeof(SMART.DevCode.DevCode51.StatusCode));
                    break;
            }
        }

        /// <summary>
        /// Adds one entry for each enum name whose bits are all set in the parsed value; zero codes
        /// and names containing MASK never match. Example: value 0x6 matches a code of 0x2 but not
        /// 0x5, since 0x6 &amp; 0x5 = 0x4. An unparsable value adds nothing.
        /// </summary>
        private static void AddActiveStatus(JsonArray active, string field, string rawValue, Type devCodeType, params string[] prefixes)
        {
            ulong value;
            if (!TryParseStatus(rawValue, out value))
            {
                return;
            }

            // Names, not values, are walked: several registers reuse the same bit values.
            foreach (string name in Enum.GetNames(devCodeType))
            {
                ulong code = Convert.ToUInt64(Enum.Parse(devCodeType, name));
                if (code == 0 || string.IsNullOrEmpty(name) || name.IndexOf("MASK", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    continue;
                }

                // An empty prefix list, as for smart50 and smart51, accepts every name; otherwise
                // the name must start with one of the prefixes, case-sensitively.
                if (prefixes != null && prefixes.Length > 0 && !prefixes.Any(prefix => name.StartsWith(prefix, StringComparison.Ordinal)))
                {
                    continue;
                }

                if ((value & code) == code)
                {
                    // The code is written as 16 uppercase hex digits, so 0x2 appears as
                    // 0000000000000002.
                    active.Add(new JsonObject
                    {
                        { "field", field },
                        { "name", name },
                        { "value", string.Format("{0:X16}", code) },
                        { "category", GetStatusCategory(name) }
                    });
                }
            }
        }

        /// <summary>
        /// An optional 0x prefix is dropped and hex is tried before decimal, so digit-only text is
        /// read as hex: "10" gives 16. Decimal parsing is reached only for text that hex rejects,
        /// such as a leading plus sign.
        /// </summary>
        private static bool TryParseStatus(string rawValue, out ulong status)
        {
            string value = (rawValue ?? string.Empty).Trim();
            if (value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                value = value.Substring(2);
            }

            return ulong.TryParse(value, System.Globalization.NumberStyles.HexNumber, null, out status) ||
                   ulong.TryParse(value, out status);
        }

        /// <summary>
        /// The register letter after the first underscore decides, e.g. F in S81PS_F_MAGRW. Any
        /// other letter falls back to "status".
        /// </summary>
        private static string GetStatusCategory(string name)
        {
            // A name without an underscore makes IndexOf return -1, so the first character of the
            // name is tested instead.
            switch (name.Substring(name.IndexOf('_') + 1, 1))
            {
                case "M": return "motion";
                case "E": return "error";
                case "F": return "fail";
                default: return "status";
            }
        }

        /// <summary>
        /// Works like AppendStep, but also tags each summary with card, repeat and phase, stores it
        /// in both the flat and the scoped list, and advances stepIndex. Request ids are
        /// NumericRequestId + stepIndex, so they follow the overall step count, not the position
        /// within a card. Returns whether every result succeeded; the caller uses false to stop the
        /// workflow.
        /// </summary>
        private bool ExecuteRfWorkflowStep(McpToolCallRequest request, Func<McpSdkRequest, Protocol.SdkResponseEnvelope> execute, Protocol.SdkResponseEnvelope combined, JsonArray topLevelSteps, JsonArray scopedSteps, ref int stepIndex, string lowLevelToolName, JsonArray arguments, int cardIndex, int? repeatIndex, string phase, JsonObject metadata = null)
        {
            McpSdkRequest sdkRequest = requestMapper.BuildTargetedRequest(lowLevelToolName, arguments, request.NumericRequestId + stepIndex);
            if (sdkRequest.Safety == McpToolSafety.RequiresConfirmation && !request.Confirmed)
            {
                throw new InvalidOperationException("MCP workflow step requires confirmation: " + sdkRequest.Tool.ToolName);
            }

            Protocol.SdkResponseEnvelope sdkResponse = execute(sdkRequest);
            // All over no results is true, so an empty response counts as success.
            bool success = sdkResponse.Results.All(result => result.Success);
            JsonObject summary = new JsonObject
            {
                { "index", stepIndex },
                { "tool", sdkRequest.Tool.ToolName },
                { "sdk_function", sdkRequest.Envelope.Functions[0].Name },
                { "success", success },
                { "msg", sdkResponse.Message },
                { "card_index", cardIndex },
                { "phase", phase }
            };
            if (repeatIndex.HasValue)
            {
                summary.Add("repeat_index", repeatIndex.Value);
            }

            AddStepMetadata(summary, metadata);
            // A JsonNode can have only one parent, so the flat list gets a deep copy and the
            // scoped list keeps the original object.
            topLevelSteps.Add(JsonNode.Parse(summary.ToJsonString()));
            scopedSteps.Add(summary);

            int resultCount = 0;
            foreach (Protocol.SdkFunctionResult result in sdkResponse.Results)
            {
                // Results are renumbered by their position in combined, so ids stay unique across
                // steps: with 3 results already present, the next becomes func3.
                combined.AddResult(new Protocol.SdkFunctionResult(
                    "func" + combined.Results.Count,
                    result.Success,
                    result.FunctionName,
                    result.Data,
                    result.ErrorCode));
                resultCount++;
            }

            // An empty response still leaves one synthetic result carrying the message as data;
            // success is then true, so its error code is 0.
            if (resultCount == 0)
            {
                combined.AddResult(new Protocol.SdkFunctionResult(
                    "func" + combined.Results.Count,
                    success,
                    sdkRequest.Envelope.Functions[0].Name,
                    sdkResponse.Message,
                    success ? (uint)0 : (uint)1));
            }

            stepIndex++;
            return success;
        }

        /// <summary>
        /// Each metadata value is deep-copied because it still belongs to the metadata object; a
        /// key already in the summary, such as index, is overwritten.
        /// </summary>
        private static void AddStepMetadata(JsonObject summary, JsonObject metadata)
        {
            if (metadata == null)
            {
                return;
            }

            foreach (KeyValuePair<string, JsonNode> item in metadata)
            {
                summary[item.Key] = item.Value == null ? null : JsonNode.Parse(item.Value.ToJsonString());
            }
        }

        /// <summary>
        /// The camelCase name wins over the snake_case one when both are given, and a missing or
        /// JSON null value yields defaultValue without a range check. A present value must be an
        /// integer node within minimum..maximum inclusive; repeatCount 101 fails against a maximum
        /// of 100.
        /// </summary>
        private static int ReadAliasInt(JsonObject arguments, string camelName, string snakeName, int defaultValue, int minimum, int maximum, string context)
        {
            JsonNode node = ReadAliasNode(arguments, camelName, snakeName);
            if (node == null)
            {
                return defaultValue;
            }

            JsonValue value = node as JsonValue;
            int parsed;
            if (value == null || !value.TryGetValue(out parsed))
            {
                throw new InvalidOperationException(context + " requires integer " + camelName + "/" + snakeName + ".");
            }

            if (parsed < minimum || parsed > maximum)
            {
                throw new InvalidOperationException(context + " " + camelName + "/" + snakeName + " must be between " + minimum + " and " + maximum + ".");
            }

            return parsed;
        }

        /// <summary>
        /// Same lookup as ReadAliasInt; a value that is not a boolean node throws, and an absent
        /// one gives defaultValue.
        /// </summary>
        private static bool ReadAliasBool(JsonObject arguments, string camelName, string snakeName, bool defaultValue)
        {
            JsonNode node = ReadAliasNode(arguments, camelName, snakeName);
            if (node == null)
            {
                return defaultValue;
            }

            JsonValue value = node as JsonValue;
            bool parsed;
            if (value == null || !value.TryGetValue(out parsed))
            {
                throw new InvalidOperationException("smart_rf_repeat_test requires boolean " + camelName + "/" + snakeName + ".");
            }

            return parsed;
        }

        /// <summary>
        /// A missing value returns null, which callers use to tell that no custom transmit was
        /// given. An array is deep-copied as the argument list; any other value becomes a
        /// one-element list holding a copy, so "A0" turns into ["A0"].
        /// </summary>
        private static JsonArray ReadTransmitArguments(JsonObject arguments)
        {
            JsonNode node = ReadAliasNode(arguments, "transmitData", "transmit_data");
            if (node == null)
            {
                return null;
            }

            JsonArray array = node as JsonArray;
            if (array != null)
            {
                return CloneArguments(array);
            }

            return new JsonArray
            {
                JsonNode.Parse(node.ToJsonString())
            };
        }

        /// <summary>
        /// With no explicit mode, transmitData decides: present means customTransmit, absent means
        /// default. An explicit value must match one of the three names exactly, case included.
        /// </summary>
        private static string ReadRfTestMode(JsonObject arguments, bool customTransmitSupplied)
        {
            JsonNode node = ReadAliasNode(arguments, "rfTestMode", "rf_test_mode");
            if (node == null)
            {
                return customTransmitSupplied ? "customTransmit" : "default";
            }

            string value = node.ToString();
            if (value == "default" || value == "customTransmit" || value == "powerOnly")
            {
                return value;
            }

            throw new InvalidOperationException("smart_rf_repeat_test rfTestMode/rf_test_mode must be default, customTransmit, or powerOnly.");
        }

        /// <summary>
        /// Profile names are matched case-sensitively, and auto is the default.
        /// </summary>
        private static string ReadRfProfile(JsonObject arguments)
        {
            string profile = ReadAliasString(arguments, "profile", "profile", "auto");
            if (profile == "auto" || profile == "mifare" || profile == "duali")
            {
                return profile;
            }

            throw new InvalidOperationException("smart_rf_repeat_test profile must be auto, mifare, or duali.");
        }

        private static string ResolveRfProfile(string profile)
        {
            // "auto" resolves to MIFARE raw commands.
            return profile == "duali" ? "duali" : "mifare";
        }

        /// <summary>
        /// supplied reports whether the caller gave a value; either way the text is normalized and
        /// must then be exactly 32 hex characters. Example: "00 11 22 33 44 55 66 77 88 99 aa bb cc
        /// dd ee ff" loses its spaces and becomes 32 uppercase characters.
        /// </summary>
        private static string ReadWriteData(JsonObject arguments, out bool supplied)
        {
            JsonNode node = ReadAliasNode(arguments, "writeData", "write_data");
            supplied = node != null;
            string value = NormalizeHex(supplied ? node.ToString() : DefaultRfWriteData);
            if (value.Length != 32)
            {
                throw new InvalidOperationException("smart_rf_repeat_test writeData/write_data must be exactly 16 bytes expressed as 32 hex characters.");
            }

            return value;
        }

        private static string ReadAliasString(JsonObject arguments, string camelName, string snakeName, string defaultValue)
        {
            JsonNode node = ReadAliasNode(arguments, camelName, snakeName);
            return node == null ? defaultValue : node.ToString();
        }

        /// <summary>
        /// Spaces and hyphens are removed before the 0x prefix is stripped, so "0x 1a-2b" gives
        /// "1A2B". Empty, odd-length or non-hex text throws, and the result is uppercase.
        /// </summary>
        private static string NormalizeHex(string value)
        {
            string normalized = (value ?? string.Empty).Replace(" ", string.Empty).Replace("-", string.Empty);
            if (normalized.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                normalized = normalized.Substring(2);
            }

            if (normalized.Length == 0 || normalized.Length % 2 != 0 || normalized.Any(character => !Uri.IsHexDigit(character)))
            {
                throw new InvalidOperationException("smart_rf_repeat_test writeData/write_data must be a hex string.");
            }

            return normalized.ToUpperInvariant();
        }

        /// <summary>
        /// Splices the block, as two uppercase hex digits (block 4 gives "04", 255 gives "FF"), and
        /// the write data into fixed command strings. duali yields four steps and any other profile
        /// the five mifare steps; in each list only the final read step is marked as read-back.
        /// </summary>
        private static RfTransmitStep[] BuildDefaultRfTransmitSteps(string profile, int block, string writeData)
        {
            string blockHex = block.ToString("X2");
            if (profile == "duali")
            {
                return new[]
                {
                    new RfTransmitStep("rf_get_status", "FD0000000117", false),
                    new RfTransmitStep("rf_load_key", "FD2F000006FFFFFFFFFFFF", false),
                    new RfTransmitStep("rf_write_block", "FD37000011" + blockHex + writeData, false),
                    new RfTransmitStep("rf_read_block", "FD35000001" + blockHex, true)
                };
            }

            return new[]
            {
                new RfTransmitStep("rf_get_csn", "FFCA000000", false),
                new RfTransmitStep("rf_load_key", "FF82200206FFFFFFFFFFFF", false),
                new RfTransmitStep("rf_authenticate", "FF860000050100" + blockHex + "6000", false),
                new RfTransmitStep("rf_write_block", "FFD600" + blockHex + "10" + writeData, false),
                new RfTransmitStep("rf_read_block", "FFB000" + blockHex + "10", true)
            };
        }

        /// <summary>
        /// Returns null when the argument object is null or neither name is present; a JSON null
        /// under the camel name falls through to the snake name.
        /// </summary>
        private static JsonNode ReadAliasNode(JsonObject arguments, string camelName, string snakeName)
        {
            return arguments == null ? null : arguments[camelName] ?? arguments[snakeName];
        }

        /// <summary>
        /// A raw SDK argument or a non-blank device name counts as a target, which switches
        /// smart_prepare_printer from discovery to opening.
        /// </summary>
        private static bool HasPreparePrinterTarget(McpToolCallRequest request)
        {
            return request.SdkArguments.Count > 0 || !string.IsNullOrWhiteSpace(ReadString(request.Arguments, "device", string.Empty));
        }

        /// <summary>
        /// Raw SdkArguments take precedence and are copied as given. Otherwise a device name builds
        /// four arguments: the device, the orientation code, a connection option that defaults to
        /// all types, and the match mode. With defaults, device "P1" gives ["P1", 2, 3, 1].
        /// </summary>
        private static JsonArray BuildPreparePrinterOpenArguments(McpToolCallRequest request)
        {
            if (request.SdkArguments.Count > 0)
            {
                return CloneArguments(request.SdkArguments);
            }

            string device = ReadString(request.Arguments, "device", string.Empty);
            if (string.IsNullOrWhiteSpace(device))
            {
                return new JsonArray();
            }

            return new JsonArray
            {
                device,
                ReadOrientation(request.Arguments),
                ReadConnectOpt(request.Arguments, "all"),
                ReadMatch(request.Arguments)
            };
        }

        /// <summary>
        /// Case-insensitive; landscape is the default, and anything other than portrait or
        /// landscape throws.
        /// </summary>
        private static int ReadOrientation(JsonObject arguments)
        {
            string orientation = ReadString(arguments, "orientation", "landscape");
            switch (orientation.ToLowerInvariant())
            {
                case "portrait":
                    return 1;
                case "landscape":
                    return 2;
                default:
                    throw new InvalidOperationException("Unsupported smart_prepare_printer orientation: " + orientation);
            }
        }

        /// <summary>
        /// An explicit connectOpt wins over deviceType. Its text may be decimal or 0x-prefixed hex,
        /// so "0x10" and "16" give the same value, while negative or unparsable values throw.
        /// Without it, deviceType is mapped, using the caller's default when absent.
        /// </summary>
        private static int ReadConnectOpt(JsonObject arguments, string defaultDeviceType)
        {
            JsonNode connectOptNode = ReadConnectOptNode(arguments);
            if (connectOptNode == null)
            {
                return ReadDeviceType(arguments, defaultDeviceType);
            }

            int connectOpt;
            string text = connectOptNode.ToString();
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                if (!int.TryParse(text.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out connectOpt))
                {
                    throw new InvalidOperationException("Unsupported smart_prepare_printer connectOpt: " + connectOptNode);
                }
            }
            else if (!int.TryParse(text, out connectOpt))
            {
                throw new InvalidOperationException("Unsupported smart_prepare_printer connectOpt: " + connectOptNode);
            }

            if (connectOpt < 0)
            {
                throw new InvalidOperationException("Unsupported smart_prepare_printer connectOpt: " + connectOptNode);
            }

            return connectOpt;
        }

        /// <summary>
        /// camelCase first, then snake_case, the same precedence as ReadAliasNode.
        /// </summary>
        private static JsonNode ReadConnectOptNode(JsonObject arguments)
        {
            return arguments == null ? null : arguments["connectOpt"] ?? arguments["connect_opt"];
        }

        /// <summary>
        /// Case-insensitive, with "net" accepted for network; cloud maps to 0x10, which the value
        /// returned for all does not include.
        /// </summary>
        private static int ReadDeviceType(JsonObject arguments, string defaultValue)
        {
            string deviceType = ReadString(arguments, "deviceType", defaultValue);
            switch (deviceType.ToLowerInvariant())
            {
                case "all":
                    return SmartDeviceListAll;
                case "usb":
                    return SmartDeviceListUsb;
                case "network":
                case "net":
                    return SmartDeviceListNetwork;
                case "cloud":
                    return SmartDeviceListCloud;
                default:
                    throw new InvalidOperationException("Unsupported smart_prepare_printer deviceType: " + deviceType);
            }
        }

        /// <summary>
        /// Case-insensitive; include and contains both give 0, and exact, the default, gives 1.
        /// </summary>
        private static int ReadMatch(JsonObject arguments)
        {
            string match = ReadString(arguments, "match", "exact");
            switch (match.ToLowerInvariant())
            {
                case "include":
                case "contains":
                    return 0;
                case "exact":
                    return 1;
                default:
                    throw new InvalidOperationException("Unsupported smart_prepare_printer match: " + match);
            }
        }

        /// <summary>
        /// front, the default, gives 0; both, double and double-sided give 2; any other value
        /// throws.
        /// </summary>
        private static int ReadPrintSide(JsonObject arguments)
        {
            string printSide = ReadString(arguments, "printSide", "front");
            switch (printSide.ToLowerInvariant())
            {
                case "front":
                    return 0;
                case "both":
                case "double":
                case "double-sided":
                    return 2;
                default:
                    throw new InvalidOperationException("Unsupported smart_print_card printSide: " + printSide);
            }
        }

        /// <summary>
        /// The first raw SDK argument takes precedence over the friendly position argument. The
        /// value must be an integer node from 0 to 7; anything else throws, with the position list
        /// in the message.
        /// </summary>
        private static int ReadMovePosition(McpToolCallRequest request)
        {
            JsonNode positionNode = null;
            if (request.SdkArguments != null && request.SdkArguments.Count > 0)
            {
                positionNode = request.SdkArguments[0];
            }
            else if (request.Arguments != null)
            {
                positionNode = request.Arguments["position"];
            }

            JsonValue value = positionNode as JsonValue;
            int position;
            if (value == null || !value.TryGetValue(out position))
            {
                throw new InvalidOperationException("smart_move_card requires integer position. Values: 0=print, 1=magnetic, 2=IC, 3=RF, 4=to rotator/flipper, 5=from rotator/flipper, 6=secondary RF/Omnikey, 7=secondary IC.");
            }

            if (position < 0 || position > 7)
            {
                throw new InvalidOperationException("Unsupported smart_move_card position: " + position + ". Values: 0=print, 1=magnetic, 2=IC, 3=RF, 4=to rotator/flipper, 5=from rotator/flipper, 6=secondary RF/Omnikey, 7=secondary IC.");
            }

            return position;
        }

        /// <summary>
        /// Case-insensitive; front, the default, gives 0 and back gives 1.
        /// </summary>
        private static int ReadPage(JsonObject arguments)
        {
            string page = ReadString(arguments, "page", "front");
            switch (page.ToLowerInvariant())
            {
                case "front":
                    return 0;
                case "back":
                    return 1;
                default:
                    throw new InvalidOperationException("Unsupported smart_draw_image page: " + page);
            }
        }

        /// <summary>
        /// Case-insensitive; color is the default, and values other than color, black and overlay
        /// throw.
        /// </summary>
        private static int ReadPanel(JsonObject arguments)
        {
            string panel = ReadString(arguments, "panel", "color");
            switch (panel.ToLowerInvariant())
            {
                case "color":
                    return 1;
                case "black":
                    return 2;
                case "overlay":
                    return 4;
                default:
                    throw new InvalidOperationException("Unsupported smart_draw_image panel: " + panel);
            }
        }

        /// <summary>
        /// Also called with an empty object from BuildDrawImageEnvelopes to get the default, 0 for
        /// best.
        /// </summary>
        private static int ReadScale(JsonObject arguments)
        {
            string scale = ReadString(arguments, "scale", "best");
            switch (scale.ToLowerInvariant())
            {
                case "best":
                    return 0;
                case "fitframe":
                case "fit-frame":
                case "fit_frame":
                    return 2;
                default:
                    throw new InvalidOperationException("Unsupported smart_draw_image scale: " + scale);
            }
        }

        /// <summary>
        /// Also called with an empty object for the compat layout, where the default middleCenter
        /// gives 17.
        /// </summary>
        private static int ReadAlign(JsonObject arguments)
        {
            string align = ReadString(arguments, "align", "middleCenter");
            switch (align.ToLowerInvariant())
            {
                case "center":
                    return 1;
                case "middlecenter":
                case "middle-center":
                case "middle_center":
                    return 17;
                default:
                    throw new InvalidOperationException("Unsupported smart_draw_image align: " + align);
            }
        }

        /// <summary>
        /// A non-string value is returned as its text, so the number 5 reads as "5"; a missing or
        /// JSON null property, or a null argument object, yields the default.
        /// </summary>
        private static string ReadString(JsonObject arguments, string propertyName, string defaultValue)
        {
            JsonNode node = arguments == null ? null : arguments[propertyName];
            return node == null ? defaultValue : node.ToString();
        }

        /// <summary>
        /// Whitespace-only text counts as missing and throws, with the context tool named in the
        /// message.
        /// </summary>
        private static string ReadRequiredString(JsonObject arguments, string propertyName, string context)
        {
            string value = ReadString(arguments, propertyName, string.Empty);
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new InvalidOperationException(context + " requires " + propertyName + ".");
            }

            return value;
        }

        /// <summary>
        /// Parses the text form, so both 150 and "150" are accepted, while 1.5 or words throw, as
        /// does a value below minimum. The error messages name smart_draw_image, its only caller
        /// here.
        /// </summary>
        private static int ReadInt(JsonObject arguments, string propertyName, int defaultValue, int minimum)
        {
            JsonNode node = arguments == null ? null : arguments[propertyName];
            if (node == null)
            {
                return defaultValue;
            }

            int value;
            if (!int.TryParse(node.ToString(), out value))
            {
                throw new InvalidOperationException("Unsupported smart_draw_image " + propertyName + ": " + node);
            }

            if (value < minimum)
            {
                throw new InvalidOperationException("Unsupported smart_draw_image " + propertyName + ": " + node);
            }

            return value;
        }

        /// <summary>
        /// Records one executed request: a summary in steps, and a copy of each SDK result in
        /// combined, renumbered func0, func1 and so on in arrival order. An empty response adds one
        /// synthetic result holding the message, so every step leaves at least one result for
        /// CreateWorkflowMessage and the response mapper.
        /// </summary>
        private static void AppendStep(Protocol.SdkResponseEnvelope combined, JsonArray steps, int stepIndex, McpSdkRequest sdkRequest, Protocol.SdkResponseEnvelope sdkResponse)
        {
            bool success = sdkResponse.Results.All(result => result.Success);
            steps.Add(new JsonObject
            {
                { "index", stepIndex },
                { "tool", sdkRequest.Tool.ToolName },
                { "sdk_function", sdkRequest.Envelope.Functions[0].Name },
                { "success", success },
                { "msg", sdkResponse.Message }
            });

            int resultCount = 0;
            foreach (Protocol.SdkFunctionResult result in sdkResponse.Results)
            {
                combined.AddResult(new Protocol.SdkFunctionResult(
                    "func" + combined.Results.Count,
                    result.Success,
                    result.FunctionName,
                    result.Data,
                    result.ErrorCode));
                resultCount++;
            }

            if (resultCount == 0)
            {
                combined.AddResult(new Protocol.SdkFunctionResult(
                    "func" + combined.Results.Count,
                    success,
                    sdkRequest.Envelope.Functions[0].Name,
                    sdkResponse.Message,
                    success ? (uint)0 : (uint)1));
            }
        }

        /// <summary>
        /// Any failed result in the combined envelope marks the whole workflow as failed. The
        /// discovery-only shape of smart_prepare_printer, recognised by a single SmartGetDeviceList
        /// result, gets its own text asking the caller to call again with a device. Otherwise,
        /// smart_check_ribbon with every result passing gives "smart_check_ribbon completed."
        /// </summary>
        private static string CreateWorkflowMessage(string workflowName, Protocol.SdkResponseEnvelope combined)
        {
            bool anyFailure = combined.Results.Any(result => !result.Success);
            if (workflowName == "smart_prepare_printer" &&
                combined.Results.Count == 1 &&
                combined.Results[0].FunctionName == "SmartGetDeviceList")
            {
                return anyFailure
                    ? "Printer discovery failed."
                    : "Device list returned. Select a device and call smart_prepare_printer with open-device args.";
            }

            return anyFailure
                ? workflowName + " failed."
                : workflowName + " completed.";
        }

        /// <summary>
        /// Deep-copies each element by round-tripping it through JSON, so the copy can be attached
        /// to a new parent and later edits leave the source untouched. A null source gives an empty
        /// array, and null elements stay null.
        /// </summary>
        private static JsonArray CloneArguments(JsonArray arguments)
        {
            JsonArray clone = new JsonArray();
            if (arguments == null)
            {
                return clone;
            }

            foreach (JsonNode node in arguments)
            {
                clone.Add(node == null ? null : JsonNode.Parse(node.ToJsonString()));
            }

            return clone;
        }

        /// <summary>
        /// One fixed RF command. Its Arguments array is created once and shared by every card and
        /// repeat that uses this step. The agent reads [slot, [bytes]]; a null slot keeps its
        /// default contactless slot.
        /// </summary>
        private sealed class RfTransmitStep
        {
            public RfTransmitStep(string phase, string command, bool isReadBack)
            {
                Phase = phase;
                Command = command;
                IsReadBack = isReadBack;
                // Converts the command's hex text to bytes and each byte to an int node, so "0A10"
                // becomes [10, 16] inside the outer array; FromHexString throws on an odd number
                // of hex digits.
                Arguments = new JsonArray(null, new JsonArray(Convert.FromHexString(command).Select(b => (JsonNode)(int)b).ToArray()));
            }

            public string Phase { get; private set; }

            public string Command { get; private set; }

            public bool IsReadBack { get; private set; }

            public JsonArray Arguments { get; private set; }
        }
    }
}
