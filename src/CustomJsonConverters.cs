/*
 * Converts configuration structures made largely of fixed-size byte buffers, plus an item and list
 * pair of records, to and from JSON for System.Text.Json. Most nested converters accept a value
 * either as a positional array or as an object with named properties. They parse it into a
 * JsonDocument and copy each field out through the shared static helpers, which coerce loose
 * numbers, booleans and strings and pad or cut bytes to each buffer's size. Every Write emits the
 * named-object form, with text buffers as filtered strings and address buffers as number arrays.
 * The certificate converters fill null or missing parts with zeroed buffers; the other converters
 * require their fields and throw when one is missing.
 */
using SC2;
using System;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using CERT_SERVICE = SC2.SmartComm2.CERT_SERVICE;
using SERVICE_8021X = SC2.SmartComm2.SERVICE_8021X;
using SMART_CERTIFICATE_CONFIG = SC2.SmartComm2.SMART_CERTIFICATE_CONFIG;
using SMART_SYSTEM_CONFIG_VER2_ALT = SC2.SmartComm2.SMART_SYSTEM_CONFIG_VER2_ALT;
using SMART_SERVICE_CONFIG_VER2_ALT = SC2.SmartComm2.SMART_SERVICE_CONFIG_VER2_ALT;
using SMART_OCP_CONFIG_VER3_ALT = SC2.SmartComm2.SMART_OCP_CONFIG_VER3_ALT;
using SMART_CLOUD_CONFIG = SC2.SmartComm2.SMART_CLOUD_CONFIG;
using SMART_SOTI_CONFIG_VER1 = SC2.SmartComm2.SMART_SOTI_CONFIG_VER1;
using PRINTERITEM = SC2.CSC2.PRINTERITEM;
using PRINTERLIST = SC2.CSC2.PRINTERLIST;

namespace TelriRio
{
    /// <summary>
    /// Holds the shared private static helpers and nests one JsonConverter per structure. The
    /// nested converters call these private helpers directly, which C# permits for nested types, so
    /// a change to a helper's coercion rules affects every converter that uses it.
    /// </summary>
    public class CustomJsonConverters
    {
        /// <summary>
        /// Positions of the four top-level parts in the nested certificate array [len, ver,
        /// service_8021x, service]. The flat form shares positions 0 and 1 and starts its
        /// service_8021x fields at position 2, which is why ReadFlatCertificateConfig begins its
        /// running index there.
        /// </summary>
        private const int CertificateConfigLenIndex = 0;
        private const int CertificateConfigVersionIndex = 1;
        private const int CertificateConfigService8021xIndex = 2;
        private const int CertificateConfigServiceIndex = 3;

        // Helper methods
        private static int GetInt(JsonNode node)
        {
            // Coerces a JsonNode to int. A null node, an object or array node, or a string that
            // does not parse, such as "abc", all give 0.
            if (node == null) return 0;

            if (node is JsonValue jsonValue)
            {
                // Tried from the narrowest type outward. A whole number that fits int returns at
                // once; a long outside int range makes Convert.ToInt32 throw OverflowException
                // instead of wrapping.
                if (jsonValue.TryGetValue<int>(out var intValue))
                    return intValue;

                if (jsonValue.TryGetValue<long>(out var longValue))
                    return Convert.ToInt32(longValue);

                // Fractional numbers round to nearest with ties to even, so 2.5 gives 2 and 3.5
                // gives 4.
                if (jsonValue.TryGetValue<double>(out var doubleValue))
                    return Convert.ToInt32(doubleValue);

                // A numeric string such as "42" parses to 42; any other string falls through to 0.
                if (jsonValue.TryGetValue<string>(out var stringValue) && int.TryParse(stringValue, out var parsed))
                    return parsed;
            }

            return 0;
        }

        /// <summary>
        /// Builds a CERT_SERVICE whose buffers are allocated at full size and zeroed, with the
        /// length fields left at their defaults, so writers and consumers of the fixed layout never
        /// meet a null buffer. The sizes match those the readers pass to ReadByteArray for the same
        /// fields.
        /// </summary>
        private static CERT_SERVICE EmptyCertService()
        {
            return new CERT_SERVICE
            {
                ca_pem = new byte[16384],
                client_pem = new byte[16384],
                client_key = new byte[16384],
                client_key_pw = new byte[64]
            };
        }

        /// <summary>
        /// The 802.1X counterpart of EmptyCertService: every buffer allocated at the size the
        /// readers use for that field and left as zeros, length fields at their defaults.
        /// </summary>
        private static SERVICE_8021X EmptyService8021x()
        {
            return new SERVICE_8021X
            {
                ca_pem = new byte[16384],
                client_eth_pem = new byte[16384],
                client_eth_key = new byte[16384],
                client_eth_key_pw = new byte[64],
                client_wifi_pem = new byte[16384],
                client_wifi_key = new byte[16384],
                client_wifi_key_pw = new byte[64]
            };
        }

        /// <summary>
        /// The shape returned for a JSON null certificate config: len and ver at their defaults,
        /// one zeroed 802.1X block and exactly two zeroed services.
        /// </summary>
        private static SMART_CERTIFICATE_CONFIG EmptyCertificateConfig()
        {
            return new SMART_CERTIFICATE_CONFIG
            {
                service_8021x = EmptyService8021x(),
                service = EmptyCertServices()
            };
        }

        /// <summary>
        /// The service array has two entries; CompleteCertServices uses this array's length to size
        /// every decoded certificate config, so changing the count here changes it everywhere.
        /// </summary>
        private static CERT_SERVICE[] EmptyCertServices()
        {
            var services = new CERT_SERVICE[2];
            for (int i = 0; i < services.Length; i++)
                services[i] = EmptyCertService();
            return services;
        }

        /// <summary>
        /// Normalises only the service array; service_8021x is left as given. Every
        /// certificate-config read path ends here so that service has exactly two entries.
        /// </summary>
        private static SMART_CERTIFICATE_CONFIG CompleteCertificateConfig(SMART_CERTIFICATE_CONFIG config)
        {
            config.service = CompleteCertServices(config.service);
            return config;
        }

        /// <summary>
        /// Copies entries by position into a fresh two-element array of empty services. A null
        /// input gives two empty services, a one-element array keeps its entry and gains one empty
        /// service, and a three-element array keeps only its first two.
        /// </summary>
        private static CERT_SERVICE[] CompleteCertServices(CERT_SERVICE[] services)
        {
            var completed = EmptyCertServices();
            for (int i = 0; i < completed.Length; i++)
            {
                if (services != null && i < services.Length)
                    completed[i] = services[i];
            }
            return completed;
        }

        /// <summary>
        /// Writes the 802.1X block as an object: length fields as numbers, and each PEM, key or
        /// password buffer through WriteEncodedString as a filtered string. Length fields are
        /// written as stored and are not recomputed from the buffer text. The property order
        /// matches the positional order Service_8021XConverter.ReadFromArray expects.
        /// </summary>
        private static void WriteService8021x(Utf8JsonWriter writer, SERVICE_8021X service_8021x)
        {
            writer.WriteStartObject();
            writer.WriteNumber("len_ca_pem", service_8021x.len_ca_pem);
            WriteEncodedString(writer, "ca_pem", service_8021x.ca_pem, 0);
            writer.WriteNumber("len_client_eth_pem", service_8021x.len_client_eth_pem);
            WriteEncodedString(writer, "client_eth_pem", service_8021x.client_eth_pem, 0);
            writer.WriteNumber("len_client_eth_key", service_8021x.len_client_eth_key);
            WriteEncodedString(writer, "client_eth_key", service_8021x.client_eth_key, 0);
            WriteEncodedString(writer, "client_eth_key_pw", service_8021x.client_eth_key_pw, 0);
            writer.WriteNumber("len_client_wifi_pem", service_8021x.len_client_wifi_pem);
            WriteEncodedString(writer, "client_wifi_pem", service_8021x.client_wifi_pem, 0);
            writer.WriteNumber("len_client_wifi_key", service_8021x.len_client_wifi_key);
            WriteEncodedString(writer, "client_wifi_key", service_8021x.client_wifi_key, 0);
            WriteEncodedString(writer, "client_wifi_key_pw", service_8021x.client_wifi_key_pw, 0);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Same scheme as WriteService8021x for one service. The seven properties come out in the
        /// order CertServiceConverter.ReadFromArray reads them positionally.
        /// </summary>
        private static void WriteCertService(Utf8JsonWriter writer, CERT_SERVICE service)
        {
            writer.WriteStartObject();
            writer.WriteNumber("len_ca_pem", service.len_ca_pem);
            WriteEncodedString(writer, "ca_pem", service.ca_pem, 0);
            writer.WriteNumber("len_client_pem", service.len_client_pem);
            WriteEncodedString(writer, "client_pem", service.client_pem, 0);
            writer.WriteNumber("len_client_key", service.len_client_key);
            WriteEncodedString(writer, "client_key", service.client_key, 0);
            WriteEncodedString(writer, "client_key_pw", service.client_key_pw, 0);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Reads the flat positional form, in which every field of the config follows the previous
        /// one in a single array.
        /// </summary>
        private static SMART_CERTIFICATE_CONFIG ReadFlatCertificateConfig(JsonElement flat)
        {
            // Fields are taken by a running index, and C# evaluates object-initializer members in
            // the order written, so moving any line below shifts which array element lands in
            // which field. service_8021x takes positions 2 to 13 and the first service positions
            // 14 to 20.
            int index = 2;
            // Two header values plus 12 service_8021x fields plus 7 first-service fields make 21
            // elements. Only a longer array carries a second service, which then fills positions
            // 21 to 27; positions missing inside a shorter array read as 0 or zeroed buffers
            // through the bounds-checked overloads.
            bool hasSecondService = flat.GetArrayLength() > 21;

            return new SMART_CERTIFICATE_CONFIG
            {
                len = ReadInt(flat, CertificateConfigLenIndex),
                ver = ReadInt(flat, CertificateConfigVersionIndex),
                service_8021x = new SERVICE_8021X
                {
                    len_ca_pem = ReadInt(flat, index++),
                    ca_pem = ReadByteArray(flat, index++, 16384),
                    len_client_eth_pem = ReadInt(flat, index++),
                    client_eth_pem = ReadByteArray(flat, index++, 16384),
                    len_client_eth_key = ReadInt(flat, index++),
                    client_eth_key = ReadByteArray(flat, index++, 16384),
                    client_eth_key_pw = ReadByteArray(flat, index++, 64),
                    len_client_wifi_pem = ReadInt(flat, index++),
                    client_wifi_pem = ReadByteArray(flat, index++, 16384),
                    len_client_wifi_key = ReadInt(flat, index++),
                    client_wifi_key = ReadByteArray(flat, index++, 16384),
                    client_wifi_key_pw = ReadByteArray(flat, index++, 64)
                },
                service = new[]
                {
                    new CERT_SERVICE
                    {
                        len_ca_pem = ReadInt(flat, index++),
                        ca_pem = ReadByteArray(flat, index++, 16384),
                        len_client_pem = ReadInt(flat, index++),
                        client_pem = ReadByteArray(flat, index++, 16384),
                        len_client_key = ReadInt(flat, index++),
                        client_key = ReadByteArray(flat, index++, 16384),
                        client_key_pw = ReadByteArray(flat, index++, 64)
                    },
                    hasSecondService
                        ? new CERT_SERVICE
                        {
                            len_ca_pem = ReadInt(flat, index++),
                            ca_pem = ReadByteArray(flat, index++, 16384),
                            len_client_pem = ReadInt(flat, index++),
                            client_pem = ReadByteArray(flat, index++, 16384),
                            len_client_key = ReadInt(flat, index++),
                            client_key = ReadByteArray(flat, index++, 16384),
                            client_key_pw = ReadByteArray(flat, index++, 64)
                        }
                        : EmptyCertService()
                }
            };
        }

        /// <summary>
        /// Recognises the nested array form [len, ver, service_8021x, service]. It returns false
        /// when the shape does not fit, and the caller then falls back to the flat reader.
        /// </summary>
        private static bool TryReadNestedCertificateConfigArray(JsonElement root, out SMART_CERTIFICATE_CONFIG config)
        {
            config = default;
            // An array of more than four elements can only be the flat form; four or fewer is
            // tried as nested first.
            if (root.ValueKind != JsonValueKind.Array || root.GetArrayLength() > 4)
                return false;

            // Either trailing part may be absent. A two-element array such as [3, 1] is accepted
            // with an empty 802.1X block and a null service array, which CompleteCertificateConfig
            // later replaces with two empty services.
            bool hasServiceConfigArray = root.GetArrayLength() > CertificateConfigServiceIndex;
            bool hasService8021x = root.GetArrayLength() > CertificateConfigService8021xIndex;
            JsonElement service8021xElement = hasService8021x ? root[CertificateConfigService8021xIndex] : default;
            JsonElement serviceConfigArray = hasServiceConfigArray ? root[CertificateConfigServiceIndex] : default;

            // Element 2 must be null, an array or an object. A number there, as in a short flat
            // array whose third element is len_ca_pem, rejects the nested form and sends the input
            // to the flat reader.
            if (hasService8021x &&
                service8021xElement.ValueKind != JsonValueKind.Null &&
                service8021xElement.ValueKind != JsonValueKind.Array &&
                service8021xElement.ValueKind != JsonValueKind.Object)
            {
                return false;
            }

            // Element 3 holds the services and may only be null or an array; an object or a scalar
            // there rejects the nested form.
            if (hasServiceConfigArray &&
                serviceConfigArray.ValueKind != JsonValueKind.Null &&
                serviceConfigArray.ValueKind != JsonValueKind.Array)
            {
                return false;
            }

            // The nested parts go to JsonSerializer.Deserialize without any JsonSerializerOptions,
            // so options given to the calling converter do not reach them.
            config = new SMART_CERTIFICATE_CONFIG
            {
                len = ReadInt(root, CertificateConfigLenIndex),
                ver = ReadInt(root, CertificateConfigVersionIndex),
                service_8021x = hasService8021x && service8021xElement.ValueKind != JsonValueKind.Null
                    ? JsonSerializer.Deserialize<SERVICE_8021X>(service8021xElement)
                    : EmptyService8021x(),
                service = hasServiceConfigArray && serviceConfigArray.ValueKind != JsonValueKind.Null
                    ? JsonSerializer.Deserialize<CERT_SERVICE[]>(serviceConfigArray)
                    : null
            };

            return true;
        }

        /// <summary>
        /// Reads a flag given as a JSON boolean or number: true gives 1 and false 0. Numbers pass
        /// through unchanged, so 5 stays 5 here although WriteBoolAsNumber later writes it as 0.
        /// GetInt32 throws FormatException for a fractional or out-of-range number. Strings, null,
        /// objects and arrays give 0.
        /// </summary>
        private static int ReadBoolAsInt(JsonElement element)
        {
            return element.ValueKind switch
            {
                JsonValueKind.True => 1,
                JsonValueKind.False => 0,
                JsonValueKind.Number => element.GetInt32(),
                _ => 0
            };
        }

        /// <summary>
        /// Byte counterpart of ReadBoolAsInt. GetByte throws FormatException for numbers outside 0
        /// to 255 or with a fraction, such as 256 or 1.5.
        /// </summary>
        private static byte ReadBoolAsByte(JsonElement element)
        {
            return element.ValueKind switch
            {
                JsonValueKind.True => 1,
                JsonValueKind.False => 0,
                JsonValueKind.Number => element.GetByte(),
                _ => 0
            };
        }

        /// <summary>
        /// A missing property, or a root that is not an object, reads as 0 instead of throwing,
        /// which lets partial certificate objects load.
        /// </summary>
        private static int ReadInt(JsonElement root, string name)
        {
            return TryGetProperty(root, name, out var element) ? ReadInt(element) : 0;
        }

        /// <summary>
        /// Lenient integer coercion. Integral numbers pass through; other numbers go through
        /// GetDouble and Convert.ToInt32, so 7.5 becomes 8 and 6.5 becomes 6, with
        /// OverflowException beyond int range. Numeric strings such as "12" parse, true is 1, and
        /// false, null, objects, arrays and unparsable strings are 0.
        /// </summary>
        private static int ReadInt(JsonElement element)
        {
            return element.ValueKind switch
            {
                JsonValueKind.Number => element.TryGetInt32(out var value)
                    ? value
                    : Convert.ToInt32(element.GetDouble()),
                JsonValueKind.String => int.TryParse(element.GetString(), out var value)
                    ? value
                    : 0,
                JsonValueKind.True => 1,
                _ => 0
            };
        }

        /// <summary>
        /// Bounds-checked positional read. An index past the end, or a root that is not an array,
        /// gives 0 instead of the IndexOutOfRangeException that root[index] raises.
        /// </summary>
        private static int ReadInt(JsonElement root, int index)
        {
            return root.ValueKind == JsonValueKind.Array && root.GetArrayLength() > index
                ? ReadInt(root[index])
                : 0;
        }

        /// <summary>
        /// Produces a buffer of exactly size bytes from either a string, taken as its UTF-8 bytes,
        /// or an array of byte numbers. Null, the empty string and every other kind of value give a
        /// buffer of zeros.
        /// </summary>
        private static byte[] ReadByteArray(JsonElement element, int size)
        {
            if (element.ValueKind == JsonValueKind.String && !element.ValueEquals(""))
            {
                var str = element.GetString();
                // Text becomes its UTF-8 bytes, so "ab" into size 4 gives the hex bytes 61 62 00
                // 00. A multi-byte character that straddles the buffer end is cut in two by
                // ToFixedSize.
                var bytes = Encoding.UTF8.GetBytes(str);
                return ToFixedSize(bytes, size);
            }
            else if (element.ValueKind == JsonValueKind.Array)
            {
                // Each element must be a JSON number from 0 to 255, because GetByte throws on
                // anything else: [10, 0, 0, 1] fills a four-byte address, while [256] or ["10"]
                // throws.
                var bytes = element.EnumerateArray()
                    .Select(e => e.GetByte())
                    .ToArray();
                return ToFixedSize(bytes, size);
            }
            else
            {
                return new byte[size];
            }
        }

        /// <summary>
        /// Bounds-checked like ReadInt(root, index): a missing element or a non-array root gives a
        /// zeroed buffer of the requested size.
        /// </summary>
        private static byte[] ReadByteArray(JsonElement root, int index, int size)
        {
            return root.ValueKind == JsonValueKind.Array && root.GetArrayLength() > index
                ? ReadByteArray(root[index], size)
                : new byte[size];
        }

        /// <summary>
        /// A missing property or a non-object root gives a zeroed buffer, matching ReadInt(root,
        /// name).
        /// </summary>
        private static byte[] ReadByteArray(JsonElement root, string name, int size)
        {
            return TryGetProperty(root, name, out var element)
                ? ReadByteArray(element, size)
                : new byte[size];
        }

        /// <summary>
        /// JsonNode counterpart of the JsonElement reader: a non-empty string value becomes UTF-8
        /// bytes, an array is converted element by element through GetInt, and anything else yields
        /// a zeroed buffer.
        /// </summary>
        private static byte[] ReadByteArray(JsonNode node, int size)
        {
            if (node is JsonValue val)
            {
                if (val.TryGetValue<string>(out var str) && !string.IsNullOrEmpty(str))
                    return ToFixedSize(Encoding.UTF8.GetBytes(str), size);
                // A value that is not a non-empty string, such as a lone number, lands here and
                // yields zeros.
                return new byte[size];
            }
            else if (node is JsonArray arr)
            {
                // Elements pass through GetInt, so "7" and 7.0 both give 7 and non-numeric items
                // give 0, but Convert.ToByte throws OverflowException for results outside 0 to
                // 255, such as 300 or -1.
                return ToFixedSize(arr.Select(e => Convert.ToByte(GetInt(e))).ToArray(), size);
            }
            return new byte[size];
        }

        /// <summary>
        /// Wraps JsonElement.TryGetProperty, which throws InvalidOperationException on a
        /// non-object, so an array, string or null root simply reports the property as missing. The
        /// name match is case-sensitive.
        /// </summary>
        private static bool TryGetProperty(JsonElement root, string name, out JsonElement element)
        {
            if (root.ValueKind == JsonValueKind.Object)
                return root.TryGetProperty(name, out element);
            element = default;
            return false;
        }

        /// <summary>
        /// Writes a flag as 0 or 1. Any other stored value is replaced by the default, 0 unless
        /// input_default is true, so a stored 2 is written as 0. The byte-typed flags of the
        /// service config reach this through implicit widening to int.
        /// </summary>
        private static void WriteBoolAsNumber(Utf8JsonWriter writer, string name, int data, bool input_default = false)
        {
            int value = input_default ? 1 : 0;
            if (data == 1 || data == 0)
                value = data;
            writer.WriteNumber(name, value);
        }

        /// <summary>
        /// Writes raw buffer bytes as a JSON number array, as for address fields, e.g. [10,0,0,1].
        /// Every byte is written, trailing zeros included, so a four-byte buffer always yields four
        /// numbers; a null buffer yields [].
        /// </summary>
        private static void WriteByteArray(Utf8JsonWriter writer, string name, byte[] data)
        {
            writer.WriteStartArray(name);
            foreach (var b in data ?? Array.Empty<byte>())
                writer.WriteNumberValue(b);
            writer.WriteEndArray();
        }

        /// <summary>
        /// Turns a fixed-size, NUL-padded buffer into a JSON string. Invalid UTF-8 makes the whole
        /// field empty. Otherwise trailing NULs are trimmed and only printable ASCII and line breaks
        /// (so PEM text keeps its lines) are kept. For
        /// example "AB\0\0" becomes "AB", and "A\0B" becomes "AB" because an interior NUL is
        /// filtered rather than trimmed. The encoding argument is not used.
        /// </summary>
        private static void WriteEncodedString(Utf8JsonWriter writer, string name, byte[] data, int encoding)
        {
            // Stays empty when decoding throws, so one bad field does not stop the rest of the
            // object from being written.
            string filterStr = "";
            try
            {
                // 1. Decode assuming UTF-8 (covers English and special symbols)
                bool throwOnInvalid = true;
                // The throwing decoder rejects invalid byte sequences, including a multi-byte
                // character cut in two by ToFixedSize truncation; a null buffer also throws here.
                // Both end in the catch and produce an empty string.
                string rawStr = new UTF8Encoding(true, throwOnInvalid).GetString(data);

                // The filter below drops NUL too, so the result is the same without this trim;
                // trimming only shortens the string the loop walks over, which matters for
                // mostly-zero buffers thousands of bytes long.
                rawStr = rawStr.TrimEnd('\0');

                // 2. Filtering: only retain ASCII printable characters (32 ~ 126) and line breaks
                var sb = new StringBuilder(rawStr.Length);
                // Tabs, other control characters and every non-ASCII character, such as é, are
                // dropped instead of escaped, so such text does not survive a write and read round
                // trip.
                foreach (char c in rawStr)
                {
                    if (IsPrintable(c))
                    {
                        sb.Append(c);
                    }
                }
                filterStr = sb.ToString();
            }
            catch
            {
                filterStr = string.Empty;
            }
            writer.WriteString(name, filterStr);
        }

        private static bool IsPrintable(char c)
        {
            // The range 32 to 126 runs from space to tilde; tab, at 9, is outside it and gets
            // dropped.
            return (c >= 32 && c <= 126) || c == '\r' || c == '\n';
        }

        // Core sizing logic: ensure file is processed and padded to fixedSize (e.g. 16384) bytes
        private static byte[] ToFixedSize(byte[] data, int fixedSize)
        {
            data = data ?? Array.Empty<byte>(); // Handle null edge case

            // A new buffer is always allocated, so the result never shares storage with the
            // caller's array.
            var buffer = new byte[fixedSize];

            // Longer input keeps only its first fixedSize bytes, so 5 bytes into a four-byte field
            // keep bytes 0 to 3. Shorter input leaves a zero tail, which WriteEncodedString trims
            // off again when the buffer holds text.
            if (data.Length >= fixedSize)
            {
                // File exceeds buffer, truncate
                Array.Copy(data, buffer, fixedSize);
            }
            else
            {
                // File smaller than buffer, remaining space stays as 0
                Array.Copy(data, buffer, data.Length);
            }

            return buffer;
        }


        /// <summary>
        /// Maps PRINTERITEM to an object with name, id, dev, desc and pid; unlike the configuration
        /// converters it has no positional array form.
        /// </summary>
        public class PrinterItemConverter : JsonConverter<PRINTERITEM>
        {
            public override PRINTERITEM Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                using var doc = JsonDocument.ParseValue(ref reader);
                var root = doc.RootElement;
                // GetProperty throws KeyNotFoundException for a missing property, so all five are
                // required. A JSON null string reads as null, a non-string value throws, and pid
                // must be an integral number within int range.
                var name = root.GetProperty("name").GetString();
                var id = root.GetProperty("id").GetString();
                var dev = root.GetProperty("dev").GetString();
                var desc = root.GetProperty("desc").GetString();
                var pid = root.GetProperty("pid").GetInt32();

                return new PRINTERITEM
                {
                    name = name,
                    id = id,
                    dev = dev,
                    desc = desc,
                    pid = pid
                };
            }

            /// <summary>
            /// Property names are fixed and case-sensitive and do not follow any naming policy in
            /// options; a null string field is written as JSON null.
            /// </summary>
            public override void Write(Utf8JsonWriter writer, PRINTERITEM value, JsonSerializerOptions options)
            {
                writer.WriteStartObject();
                writer.WriteString("name", value.name);
                writer.WriteString("id", value.id);
                writer.WriteString("dev", value.dev);
                writer.WriteString("desc", value.desc);
                writer.WriteNumber("pid", value.pid);
                writer.WriteEndObject();
            }
        }

        public class PrinterListConverter : JsonConverter<PRINTERLIST>
        {
            public override PRINTERLIST Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                using var doc = JsonDocument.ParseValue(ref reader);
                var root = doc.RootElement;

                // n is taken as given and is not compared with the number of entries in item.
                var n = root.GetProperty("n").GetInt32();
                // The item array is deserialized without forwarding options; a JSON null there
                // gives a null array.
                var item = JsonSerializer.Deserialize<PRINTERITEM[]>(root.GetProperty("item"));

                return new PRINTERLIST
                {
                    n = n,
                    item = item
                };
            }

            public override void Write(Utf8JsonWriter writer, PRINTERLIST value, JsonSerializerOptions options)
            {
                writer.WriteStartObject();
                // n is written as stored, independent of how many entries item holds; item has to
                // be non-null, since foreach over null throws NullReferenceException.
                writer.WriteNumber("n", value.n);
                writer.WriteStartArray("item");

                foreach (var item in value.item)
                {
                    // Each entry is written inline in the same shape PrinterItemConverter.Write
                    // produces, so a change to one has to be mirrored in the other for the list to
                    // stay readable.
                    writer.WriteStartObject();
                    writer.WriteString("name", item.name);
                    writer.WriteString("id", item.id);
                    writer.WriteString("dev", item.dev);
                    writer.WriteString("desc", item.desc);
                    writer.WriteNumber("pid", item.pid);
                    writer.WriteEndObject();
                }

                writer.WriteEndArray();
                writer.WriteEndObject();
            }
        }

        /// <summary>
        /// Converts the network settings structure: it reads a 16-element positional array or a
        /// named object and writes the named object.
        /// </summary>
        public class SystemConfigConverter : JsonConverter<SMART_SYSTEM_CONFIG_VER2_ALT>
        {
            public override SMART_SYSTEM_CONFIG_VER2_ALT Read(ref Utf8JsonReader reader, Type typeToConvert,
                JsonSerializerOptions options)
            {
                // Every token other than StartArray, null included, goes to ReadFromObject, where
                // GetProperty on a non-object root throws.
                if (reader.TokenType == JsonTokenType.StartArray)
                {
                    return ReadFromArray(ref reader, options);
                }

                return ReadFromObject(ref reader, options);
            }

            private static SMART_SYSTEM_CONFIG_VER2_ALT ReadFromArray(ref Utf8JsonReader reader,
                JsonSerializerOptions options)
            {
                // Repeats Read's check so this method also holds if called directly.
                if (reader.TokenType != JsonTokenType.StartArray)
                    throw new JsonException("Expected StartArray");

                // ParseValue consumes the whole value and leaves the reader on its closing token,
                // as the converter contract requires. The using disposes the pooled document only
                // after every field has been copied into new strings or buffers.
                using var doc = JsonDocument.ParseValue(ref reader);
                var root = doc.RootElement;

                // Positions are indexed directly, so an array shorter than 16 elements throws
                // IndexOutOfRangeException, unlike the bounds-checked certificate readers. Flags
                // accept booleans or numbers; address and text fields accept strings or byte
                // arrays.
                var b_on_dhcp = ReadBoolAsInt(root[0]);
                var ip = ReadByteArray(root[1], 4);
                var mask = ReadByteArray(root[2], 4);
                var gw = ReadByteArray(root[3], 4);
                var b_wifi = ReadBoolAsInt(root[4]);
                var b_wifi_dhcp = ReadBoolAsInt(root[5]);
                // ESSID and key are 32-byte buffers; text longer than 32 UTF-8 bytes is truncated.
                var wifi_essid = ReadByteArray(root[6], 32);
                var wifi_key = ReadByteArray(root[7], 32);
                var wifi_ip = ReadByteArray(root[8], 4);
                var wifi_mask = ReadByteArray(root[9], 4);
                var wifi_gw = ReadByteArray(root[10], 4);
                var wifi_b_enterprise = ReadBoolAsInt(root[11]);
                var wifi_user = ReadByteArray(root[12], 16);
                var eth_b_enterprise = ReadBoolAsInt(root[13]);
                var eth_user = ReadByteArray(root[14], 16);
                var eth_password = ReadByteArray(root[15], 32);

                return new SMART_SYSTEM_CONFIG_VER2_ALT
                {
                    b_on_dhcp = b_on_dhcp,
                    ip = ip,
                    mask = mask,
                    gw = gw,
                    b_wifi = b_wifi,
                    b_wifi_dhcp = b_wifi_dhcp,
                    wifi_essid = wifi_essid,
                    wifi_key = wifi_key,
                    wifi_ip = wifi_ip,
                    wifi_mask = wifi_mask,
                    wifi_gw = wifi_gw,
                    wifi_b_enterprise = wifi_b_enterprise,
                    wifi_user = wifi_user,
                    eth_b_enterprise = eth_b_enterprise,
                    eth_user = eth_user,
                    eth_password = eth_password
                };
            }

            private static SMART_SYSTEM_CONFIG_VER2_ALT ReadFromObject(ref Utf8JsonReader reader,
                JsonSerializerOptions options)
            {
                using var doc = JsonDocument.ParseValue(ref reader);
                var root = doc.RootElement;

                // Every one of the 16 properties is required: GetProperty throws
                // KeyNotFoundException for a missing name, and the root has to be an object.
                var b_on_dhcp = ReadBoolAsInt(root.GetProperty("b_on_dhcp"));
                var ip = ReadByteArray(root.GetProperty("ip"), 4);
                var mask = ReadByteArray(root.GetProperty("mask"), 4);
                var gw = ReadByteArray(root.GetProperty("gw"), 4);
                var b_wifi = ReadBoolAsInt(root.GetProperty("b_wifi"));
                var b_wifi_dhcp = ReadBoolAsInt(root.GetProperty("b_wifi_dhcp"));
                var wifi_essid = ReadByteArray(root.GetProperty("wifi_essid"), 32);
                var wifi_key = ReadByteArray(root.GetProperty("wifi_key"), 32);
                var wifi_ip = ReadByteArray(root.GetProperty("wifi_ip"), 4);
                var wifi_mask = ReadByteArray(root.GetProperty("wifi_mask"), 4);
                var wifi_gw = ReadByteArray(root.GetProperty("wifi_gw"), 4);
                var wifi_b_enterprise = ReadBoolAsInt(root.GetProperty("wifi_b_enterprise"));
                var wifi_user = ReadByteArray(root.GetProperty("wifi_user"), 16);
                var eth_b_enterprise = ReadBoolAsInt(root.GetProperty("eth_b_enterprise"));
                var eth_user = ReadByteArray(root.GetProperty("eth_user"), 16);
                var eth_password = ReadByteArray(root.GetProperty("eth_password"), 32);

                return new SMART_SYSTEM_CONFIG_VER2_ALT
                {
                    b_on_dhcp = b_on_dhcp,
                    ip = ip,
                    mask = mask,
                    gw = gw,
                    b_wifi = b_wifi,
                    b_wifi_dhcp = b_wifi_dhcp,
                    wifi_essid = wifi_essid,
                    wifi_key = wifi_key,
                    wifi_ip = wifi_ip,
                    wifi_mask = wifi_mask,
                    wifi_gw = wifi_gw,
                    wifi_b_enterprise = wifi_b_enterprise,
                    wifi_user = wifi_user,
                    eth_b_enterprise = eth_b_enterprise,
                    eth_user = eth_user,
                    eth_password = eth_password
                };
            }

            public override void Write(Utf8JsonWriter writer, SMART_SYSTEM_CONFIG_VER2_ALT value,
                JsonSerializerOptions options)
            {
                // Keys come out in the same order as the positional form. Addresses are written as
                // number arrays and text fields as filtered strings, and ReadByteArray accepts
                // both shapes, so this output can be read back through ReadFromObject.
                writer.WriteStartObject();
                WriteBoolAsNumber(writer, "b_on_dhcp", value.b_on_dhcp);
                WriteByteArray(writer, "ip", value.ip);
                WriteByteArray(writer, "mask", value.mask);
                WriteByteArray(writer, "gw", value.gw);
                WriteBoolAsNumber(writer, "b_wifi", value.b_wifi);
                WriteBoolAsNumber(writer, "b_wifi_dhcp", value.b_wifi_dhcp);
                WriteEncodedString(writer, "wifi_essid", value.wifi_essid, 0);
                WriteEncodedString(writer, "wifi_key", value.wifi_key, 0);
                WriteByteArray(writer, "wifi_ip", value.wifi_ip);
                WriteByteArray(writer, "wifi_mask", value.wifi_mask);
                WriteByteArray(writer, "wifi_gw", value.wifi_gw);
                WriteBoolAsNumber(writer, "wifi_b_enterprise", value.wifi_b_enterprise);
                WriteEncodedString(writer, "wifi_user", value.wifi_user, 0);
                WriteBoolAsNumber(writer, "eth_b_enterprise", value.eth_b_enterprise);
                WriteEncodedString(writer, "eth_user", value.eth_user, 0);
                WriteEncodedString(writer, "eth_password", value.eth_password, 0);

                writer.WriteEndObject();
            }
        }

        /// <summary>
        /// Converts the service settings structure from a 21-element positional array or a named
        /// object; it writes the named object.
        /// </summary>
        public class ServiceConfigConverter : JsonConverter<SMART_SERVICE_CONFIG_VER2_ALT>
        {
            public override SMART_SERVICE_CONFIG_VER2_ALT Read(ref Utf8JsonReader reader,
                Type typeToConvert, JsonSerializerOptions options)
            {
                if (reader.TokenType == JsonTokenType.StartArray)
                {
                    return ReadFromArray(ref reader, options);
                }

                return ReadFromObject(ref reader, options);
            }

            private static SMART_SERVICE_CONFIG_VER2_ALT ReadFromArray(ref Utf8JsonReader reader,
                JsonSerializerOptions options)
            {
                if (reader.TokenType != JsonTokenType.StartArray)
                    throw new JsonException("Expected StartArray");

                using var doc = JsonDocument.ParseValue(ref reader);
                var root = doc.RootElement;

                // Read as numbers/bytes (0/1) from JSON array
                var b_on_usb_spool = ReadBoolAsInt(root[0]);
                var b_on_net_spool = ReadBoolAsInt(root[1]);
                var b_on_net_sdk = ReadBoolAsInt(root[2]);
                // Ports, timeouts, net_sdk_b_ssl, log_level and b_on_snmp use GetInt32 and must be
                // integral JSON numbers; true or false there throws InvalidOperationException
                // instead of mapping to 1 or 0.
                var net_spool_port = root[3].GetInt32();
                var net_spool_timeout = root[4].GetInt32();
                var net_sdk_b_ssl = root[5].GetInt32();
                var net_sdk_b_user_auth = ReadBoolAsInt(root[6]);
                var net_sdk_b_cardout = ReadBoolAsInt(root[7]);
                var net_sdk_port = root[8].GetInt32();
                var net_sdk_timeout = root[9].GetInt32();
                var log_level = root[10].GetInt32();
                var b_on_flashusb_monitor = ReadBoolAsInt(root[11]);
                var b_on_snmp = root[12].GetInt32();
                // The casts to short keep the low 16 bits in an unchecked context, so 70000 would
                // become 4464.
                var v3_auth = (short)(root[13].GetInt32());
                var v3_encr = (short)(root[14].GetInt32());
                // v3_id, v3_pw and v3_key are 16-byte buffers; text longer than 16 UTF-8 bytes is
                // truncated.
                var v3_id = ReadByteArray(root[15], 16);
                var v3_pw = ReadByteArray(root[16], 16);
                var v3_key = ReadByteArray(root[17], 16);
                // These three flags are stored as bytes, so they are read with ReadBoolAsByte, and
                // a number above 255 throws.
                var b_on_tftp = ReadBoolAsByte(root[18]);
                var b_on_telnet = ReadBoolAsByte(root[19]);
                var b_on_prn_dump = ReadBoolAsByte(root[20]);

                return new SMART_SERVICE_CONFIG_VER2_ALT
                {
                    b_on_usb_spool = b_on_usb_spool,
                    b_on_net_spool = b_on_net_spool,
                    b_on_net_sdk = b_on_net_sdk,
                    net_spool_port = net_spool_port,
                    net_spool_timeout = net_spool_timeout,
                    net_sdk_b_ssl = net_sdk_b_ssl,
                    net_sdk_b_user_auth = net_sdk_b_user_auth,
                    net_sdk_b_cardout = net_sdk_b_cardout,
                    net_sdk_port = net_sdk_port,
                    net_sdk_timeout = net_sdk_timeout,
                    log_level = log_level,
                    b_on_flashusb_monitor = b_on_flashusb_monitor,
                    b_on_snmp = b_on_snmp,
                    v3_auth = v3_auth,
                    v3_encr = v3_encr,
                    v3_id = v3_id,
                    v3_pw = v3_pw,
                    v3_key = v3_key,
                    b_on_tftp = b_on_tftp,
                    b_on_telnet = b_on_telnet,
                    b_on_prn_dump = b_on_prn_dump
                };
            }

            private static SMART_SERVICE_CONFIG_VER2_ALT ReadFromObject(ref Utf8JsonReader reader,
                JsonSerializerOptions options)
            {
                using var doc = JsonDocument.ParseValue(ref reader);
                var root = doc.RootElement;

                // All 21 properties are required; a missing one throws KeyNotFoundException.
                var b_on_usb_spool = ReadBoolAsInt(root.GetProperty("b_on_usb_spool"));
                var b_on_net_spool = ReadBoolAsInt(root.GetProperty("b_on_net_spool"));
                var b_on_net_sdk = ReadBoolAsInt(root.GetProperty("b_on_net_sdk"));
                var net_spool_port = root.GetProperty("net_spool_port").GetInt32();
                var net_spool_timeout = root.GetProperty("net_spool_timeout").GetInt32();
                var net_sdk_b_ssl = root.GetProperty("net_sdk_b_ssl").GetInt32();
                var net_sdk_b_user_auth = ReadBoolAsInt(root.GetProperty("net_sdk_b_user_auth"));
                var net_sdk_b_cardout = ReadBoolAsInt(root.GetProperty("net_sdk_b_cardout"));
                var net_sdk_port = root.GetProperty("net_sdk_port").GetInt32();
                var net_sdk_timeout = root.GetProperty("net_sdk_timeout").GetInt32();
                var log_level = root.GetProperty("log_level").GetInt32();
                var b_on_flashusb_monitor = ReadBoolAsInt(root.GetProperty("b_on_flashusb_monitor"));
                var b_on_snmp = root.GetProperty("b_on_snmp").GetInt32();
                var v3_auth = (short)(root.GetProperty("v3_auth").GetInt32());
                var v3_encr = (short)(root.GetProperty("v3_encr").GetInt32());
                var v3_id = ReadByteArray(root.GetProperty("v3_id"), 16);
                var v3_pw = ReadByteArray(root.GetProperty("v3_pw"), 16);
                var v3_key = ReadByteArray(root.GetProperty("v3_key"), 16);
                var b_on_tftp = ReadBoolAsByte(root.GetProperty("b_on_tftp"));
                var b_on_telnet = ReadBoolAsByte(root.GetProperty("b_on_telnet"));
                var b_on_prn_dump = ReadBoolAsByte(root.GetProperty("b_on_prn_dump"));

                return new SMART_SERVICE_CONFIG_VER2_ALT
                {
                    b_on_usb_spool = b_on_usb_spool,
                    b_on_net_spool = b_on_net_spool,
                    b_on_net_sdk = b_on_net_sdk,
                    net_spool_port = net_spool_port,
                    net_spool_timeout = net_spool_timeout,
                    net_sdk_b_ssl = net_sdk_b_ssl,
                    net_sdk_b_user_auth = net_sdk_b_user_auth,
                    net_sdk_b_cardout = net_sdk_b_cardout,
                    net_sdk_port = net_sdk_port,
                    net_sdk_timeout = net_sdk_timeout,
                    log_level = log_level,
                    b_on_flashusb_monitor = b_on_flashusb_monitor,
                    b_on_snmp = b_on_snmp,
                    v3_auth = v3_auth,
                    v3_encr = v3_encr,
                    v3_id = v3_id,
                    v3_pw = v3_pw,
                    v3_key = v3_key,
                    b_on_tftp = b_on_tftp,
                    b_on_telnet = b_on_telnet,
                    b_on_prn_dump = b_on_prn_dump
                };
            }

            public override void Write(Utf8JsonWriter writer, SMART_SERVICE_CONFIG_VER2_ALT value,
                JsonSerializerOptions options)
            {
                writer.WriteStartObject();
                WriteBoolAsNumber(writer, "b_on_usb_spool", value.b_on_usb_spool);
                WriteBoolAsNumber(writer, "b_on_net_spool", value.b_on_net_spool);
                WriteBoolAsNumber(writer, "b_on_net_sdk", value.b_on_net_sdk);
                writer.WriteNumber("net_spool_port", value.net_spool_port);
                writer.WriteNumber("net_spool_timeout", value.net_spool_timeout);
                // net_sdk_b_ssl and b_on_snmp are written with WriteNumber, so values other than 0
                // and 1 survive a round trip, while the fields written with WriteBoolAsNumber
                // collapse such values to 0.
                writer.WriteNumber("net_sdk_b_ssl", value.net_sdk_b_ssl);
                WriteBoolAsNumber(writer, "net_sdk_b_user_auth", value.net_sdk_b_user_auth);
                WriteBoolAsNumber(writer, "net_sdk_b_cardout", value.net_sdk_b_cardout);
                writer.WriteNumber("net_sdk_port", value.net_sdk_port);
                writer.WriteNumber("net_sdk_timeout", value.net_sdk_timeout);
                writer.WriteNumber("log_level", value.log_level);
                WriteBoolAsNumber(writer, "b_on_flashusb_monitor", value.b_on_flashusb_monitor);
                writer.WriteNumber("b_on_snmp", value.b_on_snmp);
                writer.WriteNumber("v3_auth", value.v3_auth);
                writer.WriteNumber("v3_encr", value.v3_encr);
                WriteEncodedString(writer, "v3_id", value.v3_id, 0);
                WriteEncodedString(writer, "v3_pw", value.v3_pw, 0);
                WriteEncodedString(writer, "v3_key", value.v3_key, 0);
                WriteBoolAsNumber(writer, "b_on_tftp", value.b_on_tftp);
                WriteBoolAsNumber(writer, "b_on_telnet", value.b_on_telnet);
                WriteBoolAsNumber(writer, "b_on_prn_dump", value.b_on_prn_dump);

                writer.WriteEndObject();
            }
        }

        /// <summary>
        /// Converts the eleven-field settings structure from a positional array or a named object
        /// and writes the named object.
        /// </summary>
        public class OCPConfigConverter : JsonConverter<SMART_OCP_CONFIG_VER3_ALT>
        {
            public override SMART_OCP_CONFIG_VER3_ALT Read(ref Utf8JsonReader reader,
                Type typeToConvert, JsonSerializerOptions options)
            {
                if (reader.TokenType == JsonTokenType.StartArray)
                {
                    return ReadFromArray(ref reader, options);
                }

                return ReadFromObject(ref reader, options);
            }

            private static SMART_OCP_CONFIG_VER3_ALT ReadFromArray(ref Utf8JsonReader reader,
                JsonSerializerOptions options)
            {
                if (reader.TokenType != JsonTokenType.StartArray)
                    throw new JsonException("Expected StartArray");

                using var doc = JsonDocument.ParseValue(ref reader);
                var root = doc.RootElement;

                var b_on_net_ocp = ReadBoolAsInt(root[0]);
                var net_ocp_b_terminal = ReadBoolAsInt(root[1]);
                // net_ocp_b_ssl, the ports and the timeouts use GetInt32 and must be integral
                // numbers; a boolean there throws. Any missing position throws
                // IndexOutOfRangeException.
                var net_ocp_b_ssl = root[2].GetInt32();
                var net_ocp_b_user_auth = ReadBoolAsInt(root[3]);
                var net_ocp_b_cardout = ReadBoolAsInt(root[4]);
                var net_ocp_port = root[5].GetInt32();
                var net_ocp_timeout = root[6].GetInt32();
                var b_on_net_lpd = ReadBoolAsInt(root[7]);
                var net_lpd_port = root[8].GetInt32();
                var net_lpd_timeout = root[9].GetInt32();
                var b_on_net_lpdgate = ReadBoolAsInt(root[10]);

                return new SMART_OCP_CONFIG_VER3_ALT
                {
                    b_on_net_ocp = b_on_net_ocp,
                    net_ocp_b_terminal = net_ocp_b_terminal,
                    net_ocp_b_ssl = net_ocp_b_ssl,
                    net_ocp_b_user_auth = net_ocp_b_user_auth,
                    net_ocp_b_cardout = net_ocp_b_cardout,
                    net_ocp_port = net_ocp_port,
                    net_ocp_timeout = net_ocp_timeout,
                    b_on_net_lpd = b_on_net_lpd,
                    net_lpd_port = net_lpd_port,
                    net_lpd_timeout = net_lpd_timeout,
                    b_on_net_lpdgate = b_on_net_lpdgate
                };
            }

            private static SMART_OCP_CONFIG_VER3_ALT ReadFromObject(ref Utf8JsonReader reader,
                JsonSerializerOptions options)
            {
                using var doc = JsonDocument.ParseValue(ref reader);
                var root = doc.RootElement;

                // Every property is required; GetProperty throws KeyNotFoundException for a
                // missing one.
                var b_on_net_ocp = ReadBoolAsInt(root.GetProperty("b_on_net_ocp"));
                var net_ocp_b_terminal = ReadBoolAsInt(root.GetProperty("net_ocp_b_terminal"));
                var net_ocp_b_ssl = root.GetProperty("net_ocp_b_ssl").GetInt32();
                var net_ocp_b_user_auth = ReadBoolAsInt(root.GetProperty("net_ocp_b_user_auth"));
                var net_ocp_b_cardout = ReadBoolAsInt(root.GetProperty("net_ocp_b_cardout"));
                var net_ocp_port = root.GetProperty("net_ocp_port").GetInt32();
                var net_ocp_timeout = root.GetProperty("net_ocp_timeout").GetInt32();
                var b_on_net_lpd = ReadBoolAsInt(root.GetProperty("b_on_net_lpd"));
                var net_lpd_port = root.GetProperty("net_lpd_port").GetInt32();
                var net_lpd_timeout = root.GetProperty("net_lpd_timeout").GetInt32();
                var b_on_net_lpdgate = ReadBoolAsInt(root.GetProperty("b_on_net_lpdgate"));

                return new SMART_OCP_CONFIG_VER3_ALT
                {
                    b_on_net_ocp = b_on_net_ocp,
                    net_ocp_b_terminal = net_ocp_b_terminal,
                    net_ocp_b_ssl = net_ocp_b_ssl,
                    net_ocp_b_user_auth = net_ocp_b_user_auth,
                    net_ocp_b_cardout = net_ocp_b_cardout,
                    net_ocp_port = net_ocp_port,
                    net_ocp_timeout = net_ocp_timeout,
                    b_on_net_lpd = b_on_net_lpd,
                    net_lpd_port = net_lpd_port,
                    net_lpd_timeout = net_lpd_timeout,
                    b_on_net_lpdgate = b_on_net_lpdgate
                };
            }

            public override void Write(Utf8JsonWriter writer, SMART_OCP_CONFIG_VER3_ALT value,
                JsonSerializerOptions options)
            {
                writer.WriteStartObject();
                WriteBoolAsNumber(writer, "b_on_net_ocp", value.b_on_net_ocp);
                WriteBoolAsNumber(writer, "net_ocp_b_terminal", value.net_ocp_b_terminal);
                // Written as a raw number like the ports, so values other than 0 and 1 are kept,
                // unlike the neighbouring flags.
                writer.WriteNumber("net_ocp_b_ssl", value.net_ocp_b_ssl);
                WriteBoolAsNumber(writer, "net_ocp_b_user_auth", value.net_ocp_b_user_auth);
                WriteBoolAsNumber(writer, "net_ocp_b_cardout", value.net_ocp_b_cardout);
                writer.WriteNumber("net_ocp_port", value.net_ocp_port);
                writer.WriteNumber("net_ocp_timeout", value.net_ocp_timeout);
                WriteBoolAsNumber(writer, "b_on_net_lpd", value.b_on_net_lpd);
                writer.WriteNumber("net_lpd_port", value.net_lpd_port);
                writer.WriteNumber("net_lpd_timeout", value.net_lpd_timeout);
                WriteBoolAsNumber(writer, "b_on_net_lpdgate", value.b_on_net_lpdgate);

                writer.WriteEndObject();
            }
        }

        public class CloudConfigConverter : JsonConverter<SMART_CLOUD_CONFIG>
        {
            public override SMART_CLOUD_CONFIG Read(ref Utf8JsonReader reader,
                Type typeToConvert, JsonSerializerOptions options)
            {
                if (reader.TokenType == JsonTokenType.StartArray)
                {
                    return ReadFromArray(ref reader, options);
                }

                return ReadFromObject(ref reader, options);
            }

            private static SMART_CLOUD_CONFIG ReadFromArray(ref Utf8JsonReader reader,
                JsonSerializerOptions options)
            {
                if (reader.TokenType != JsonTokenType.StartArray)
                    throw new JsonException("Expected StartArray");

                using var doc = JsonDocument.ParseValue(ref reader);
                var root = doc.RootElement;

                // Seven positional elements, all required. host, printer_id and password are
                // 32-byte buffers, so longer text is truncated.
                var b_on_net_cloud = ReadBoolAsInt(root[0]);
                var host = ReadByteArray(root[1], 32);
                var tunnel_port = root[2].GetInt32();
                var report_port = root[3].GetInt32();
                var report_period = root[4].GetInt32();
                var printer_id = ReadByteArray(root[5], 32);
                var password = ReadByteArray(root[6], 32);

                return new SMART_CLOUD_CONFIG
                {
                    b_on_net_cloud = b_on_net_cloud,
                    host = host,
                    tunnel_port = tunnel_port,
                    report_port = report_port,
                    report_period = report_period,
                    printer_id = printer_id,
                    password = password
                };
            }

            private static SMART_CLOUD_CONFIG ReadFromObject(ref Utf8JsonReader reader,
                JsonSerializerOptions options)
            {
                using var doc = JsonDocument.ParseValue(ref reader);
                var root = doc.RootElement;

                var b_on_net_cloud = ReadBoolAsInt(root.GetProperty("b_on_net_cloud"));
                var host = ReadByteArray(root.GetProperty("host"), 32);
                // Ports and period use GetInt32 and must be integral numbers.
                var tunnel_port = root.GetProperty("tunnel_port").GetInt32();
                var report_port = root.GetProperty("report_port").GetInt32();
                var report_period = root.GetProperty("report_period").GetInt32();
                var printer_id = ReadByteArray(root.GetProperty("printer_id"), 32);
                var password = ReadByteArray(root.GetProperty("password"), 32);

                return new SMART_CLOUD_CONFIG
                {
                    b_on_net_cloud = b_on_net_cloud,
                    host = host,
                    tunnel_port = tunnel_port,
                    report_port = report_port,
                    report_period = report_period,
                    printer_id = printer_id,
                    password = password
                };
            }

            public override void Write(Utf8JsonWriter writer, SMART_CLOUD_CONFIG value,
                JsonSerializerOptions options)
            {
                writer.WriteStartObject();
                WriteBoolAsNumber(writer, "b_on_net_cloud", value.b_on_net_cloud);
                // host, printer_id and password are written through WriteEncodedString, so a
                // buffer truncated mid-character at 32 bytes is written as an empty string.
                WriteEncodedString(writer, "host", value.host, 0);
                writer.WriteNumber("tunnel_port", value.tunnel_port);
                writer.WriteNumber("report_port", value.report_port);
                writer.WriteNumber("report_period", value.report_period);
                WriteEncodedString(writer, "printer_id", value.printer_id, 0);
                WriteEncodedString(writer, "password", value.password, 0);
                writer.WriteEndObject();
            }
        }

        /// <summary>
        /// Unlike the network converters, every read path here is tolerant: null gives zeroed
        /// buffers, and missing array elements or properties give 0 or zeroed buffers instead of
        /// throwing.
        /// </summary>
        public class Service_8021XConverter : JsonConverter<SERVICE_8021X>
        {
            public override SERVICE_8021X Read(ref Utf8JsonReader reader, Type typeToConvert,
                JsonSerializerOptions options)
            {
                // The null token is itself the whole value, so returning without reading leaves
                // the reader where the converter contract expects it.
                if (reader.TokenType == JsonTokenType.Null)
                {
                    return EmptyService8021x();
                }

                if (reader.TokenType == JsonTokenType.StartArray)
                {
                    return ReadFromArray(ref reader, options);
                }

                return ReadFromObject(ref reader, options);
            }

            private static SERVICE_8021X ReadFromArray(ref Utf8JsonReader reader,
                JsonSerializerOptions options)
            {
                if (reader.TokenType != JsonTokenType.StartArray)
                    throw new JsonException("Expected StartArray");

                using var doc = JsonDocument.ParseValue(ref reader);
                var root = doc.RootElement;

                // The same twelve fields as positions 2 to 13 of the flat certificate form,
                // starting here at 0; a short array reads its missing tail as zeros.
                var len_ca_pem = ReadInt(root, 0);
                var ca_pem = ReadByteArray(root, 1, 16384);
                var len_client_eth_pem = ReadInt(root, 2);
                var client_eth_pem = ReadByteArray(root, 3, 16384);
                var len_client_eth_key = ReadInt(root, 4);
                var client_eth_key = ReadByteArray(root, 5, 16384);
                var client_eth_key_pw = ReadByteArray(root, 6, 64);
                var len_client_wifi_pem = ReadInt(root, 7);
                var client_wifi_pem = ReadByteArray(root, 8, 16384);
                var len_client_wifi_key = ReadInt(root, 9);
                var client_wifi_key = ReadByteArray(root, 10, 16384);
                var client_wifi_key_pw = ReadByteArray(root, 11, 64);

                return new SERVICE_8021X
                {
                    len_ca_pem = len_ca_pem,
                    ca_pem = ca_pem,
                    len_client_eth_pem = len_client_eth_pem,
                    client_eth_pem = client_eth_pem,
                    len_client_eth_key = len_client_eth_key,
                    client_eth_key = client_eth_key,
                    client_eth_key_pw = client_eth_key_pw,
                    len_client_wifi_pem = len_client_wifi_pem,
                    client_wifi_pem = client_wifi_pem,
                    len_client_wifi_key = len_client_wifi_key,
                    client_wifi_key = client_wifi_key,
                    client_wifi_key_pw = client_wifi_key_pw
                };
            }

            private static SERVICE_8021X ReadFromObject(ref Utf8JsonReader reader,
                JsonSerializerOptions options)
            {
                using var doc = JsonDocument.ParseValue(ref reader);
                var root = doc.RootElement;

                if (root.ValueKind == JsonValueKind.Null)
                {
                    // Keeps Read's null handling when this method is reached with a document whose
                    // root is null.
                    return EmptyService8021x();
                }

                // Each property is optional, and buffers accept a string or a byte array, so the
                // string output of Write reads back.
                var len_ca_pem = ReadInt(root, "len_ca_pem");
                var ca_pem = ReadByteArray(root, "ca_pem", 16384);
                var len_client_eth_pem = ReadInt(root, "len_client_eth_pem");
                var client_eth_pem = ReadByteArray(root, "client_eth_pem", 16384);
                var len_client_eth_key = ReadInt(root, "len_client_eth_key");
                var client_eth_key = ReadByteArray(root, "client_eth_key", 16384);
                var client_eth_key_pw = ReadByteArray(root, "client_eth_key_pw", 64);
                var len_client_wifi_pem = ReadInt(root, "len_client_wifi_pem");
                var client_wifi_pem = ReadByteArray(root, "client_wifi_pem", 16384);
                var len_client_wifi_key = ReadInt(root, "len_client_wifi_key");
                var client_wifi_key = ReadByteArray(root, "client_wifi_key", 16384);
                var client_wifi_key_pw = ReadByteArray(root, "client_wifi_key_pw", 64);

                return new SERVICE_8021X
                {
                    len_ca_pem = len_ca_pem,
                    ca_pem = ca_pem,
                    len_client_eth_pem = len_client_eth_pem,
                    client_eth_pem = client_eth_pem,
                    len_client_eth_key = len_client_eth_key,
                    client_eth_key = client_eth_key,
                    client_eth_key_pw = client_eth_key_pw,
                    len_client_wifi_pem = len_client_wifi_pem,
                    client_wifi_pem = client_wifi_pem,
                    len_client_wifi_key = len_client_wifi_key,
                    client_wifi_key = client_wifi_key,
                    client_wifi_key_pw = client_wifi_key_pw
                };
            }

            public override void Write(Utf8JsonWriter writer, SERVICE_8021X value,
                JsonSerializerOptions options)
            {
                // Shares the writer CertificateConfigConverter uses for its embedded block, so the
                // standalone and embedded forms match.
                WriteService8021x(writer, value);
            }
        }

        public class CertServiceConverter : JsonConverter<CERT_SERVICE>
        {
            public override CERT_SERVICE Read(ref Utf8JsonReader reader, Type typeToConvert,
                JsonSerializerOptions options)
            {
                if (reader.TokenType == JsonTokenType.Null)
                {
                    // A null token gives a service with full-size zeroed buffers instead of a
                    // default value.
                    return EmptyCertService();
                }

                if (reader.TokenType == JsonTokenType.StartArray)
                {
                    return ReadFromArray(ref reader, options);
                }

                return ReadFromObject(ref reader, options);
            }

            private static CERT_SERVICE ReadFromArray(ref Utf8JsonReader reader,
                JsonSerializerOptions options)
            {
                if (reader.TokenType != JsonTokenType.StartArray)
                    throw new JsonException("Expected StartArray");

                using var doc = JsonDocument.ParseValue(ref reader);
                var root = doc.RootElement;

                // Seven positions matching one service's slice of the flat certificate form;
                // missing ones read as 0 or zeroed buffers.
                var len_ca_pem = ReadInt(root, 0);
                var ca_pem = ReadByteArray(root, 1, 16384);
                var len_client_pem = ReadInt(root, 2);
                var client_pem = ReadByteArray(root, 3, 16384);
                var len_client_key = ReadInt(root, 4);
                var client_key = ReadByteArray(root, 5, 16384);
                var client_key_pw = ReadByteArray(root, 6, 64);

                return new CERT_SERVICE
                {
                    len_ca_pem = len_ca_pem,
                    ca_pem = ca_pem,
                    len_client_pem = len_client_pem,
                    client_pem = client_pem,
                    len_client_key = len_client_key,
                    client_key = client_key,
                    client_key_pw = client_key_pw
                };
            }

            private static CERT_SERVICE ReadFromObject(ref Utf8JsonReader reader,
                JsonSerializerOptions options)
            {
                using var doc = JsonDocument.ParseValue(ref reader);
                var root = doc.RootElement;

                if (root.ValueKind == JsonValueKind.Null)
                {
                    // Keeps Read's null handling when the parsed root is null.
                    return EmptyCertService();
                }

                // Each property is optional and buffers accept a string or a byte array, so
                // Write's string output reads back.
                var len_ca_pem = ReadInt(root, "len_ca_pem");
                var ca_pem = ReadByteArray(root, "ca_pem", 16384);
                var len_client_pem = ReadInt(root, "len_client_pem");
                var client_pem = ReadByteArray(root, "client_pem", 16384);
                var len_client_key = ReadInt(root, "len_client_key");
                var client_key = ReadByteArray(root, "client_key", 16384);
                var client_key_pw = ReadByteArray(root, "client_key_pw", 64);

                return new CERT_SERVICE
                {
                    len_ca_pem = len_ca_pem,
                    ca_pem = ca_pem,
                    len_client_pem = len_client_pem,
                    client_pem = client_pem,
                    len_client_key = len_client_key,
                    client_key = client_key,
                    client_key_pw = client_key_pw
                };
            }

            public override void Write(Utf8JsonWriter writer, CERT_SERVICE value,
                JsonSerializerOptions options)
            {
                // Shares WriteCertService with CertificateConfigConverter.Write, which emits each
                // array entry in the same shape.
                WriteCertService(writer, value);
            }
        }

        public class CertificateConfigConverter : JsonConverter<SMART_CERTIFICATE_CONFIG>
        {
            public override SMART_CERTIFICATE_CONFIG Read(ref Utf8JsonReader reader,
                Type typeToConvert, JsonSerializerOptions options)
            {
                // A null token yields the complete empty shape, with allocated buffers and two
                // services, instead of a default value.
                if (reader.TokenType == JsonTokenType.Null)
                {
                    return EmptyCertificateConfig();
                }

                if (reader.TokenType == JsonTokenType.StartArray)
                {
                    return ReadFromArray(ref reader, options);
                }

                return ReadFromObject(ref reader, options);
            }

            private static SMART_CERTIFICATE_CONFIG ReadFromArray(ref Utf8JsonReader reader,
                JsonSerializerOptions options)
            {
                if (reader.TokenType != JsonTokenType.StartArray)
                    throw new JsonException("Expected StartArray");

                using var doc = JsonDocument.ParseValue(ref reader);
                var root = doc.RootElement;
                // The nested form is tried first and only arrays it rejects fall through to the
                // flat reader: [1, 2, {...}, [{...}]] is nested, while a 28-element array is flat.
                if (TryReadNestedCertificateConfigArray(root, out var nestedConfig))
                {
                    return CompleteCertificateConfig(nestedConfig);
                }

                // The flat reader already builds two services, but the result still goes through
                // CompleteCertificateConfig so both branches share the same normalisation.
                return CompleteCertificateConfig(ReadFlatCertificateConfig(root));
            }

            private static SMART_CERTIFICATE_CONFIG ReadFromObject(ref Utf8JsonReader reader,
                JsonSerializerOptions options)
            {
                using var doc = JsonDocument.ParseValue(ref reader);
                var root = doc.RootElement;

                if (root.ValueKind == JsonValueKind.Null)
                {
                    // Keeps Read's null handling when the parsed root is null.
                    return EmptyCertificateConfig();
                }

                var len = ReadInt(root, "len");
                var ver = ReadInt(root, "ver");
                // A missing or null service_8021x becomes a zeroed block, while a missing or null
                // service stays null until CompleteCertificateConfig replaces it with two empty
                // services.
                var service_8021x = TryGetProperty(root, "service_8021x", out var service_8021x_el) &&
                                    service_8021x_el.ValueKind != JsonValueKind.Null
                    ? JsonSerializer.Deserialize<SERVICE_8021X>(service_8021x_el)
                    : EmptyService8021x();
                var service = TryGetProperty(root, "service", out var service_el) &&
                              service_el.ValueKind != JsonValueKind.Null
                    ? JsonSerializer.Deserialize<CERT_SERVICE[]>(service_el)
                    : null;

                return CompleteCertificateConfig(new SMART_CERTIFICATE_CONFIG
                {
                    len = len,
                    ver = ver,
                    service_8021x = service_8021x,
                    service = service
                });
            }

            public override void Write(Utf8JsonWriter writer, SMART_CERTIFICATE_CONFIG value,
                JsonSerializerOptions options)
            {
                // Writes the object form even when the value was read from an array. value.service
                // has to be non-null for the foreach below, and every entry is written, so a value
                // built outside the readers may emit other than two services.
                writer.WriteStartObject();
                writer.WriteNumber("len", value.len);
                writer.WriteNumber("ver", value.ver);

                // WritePropertyName followed by the WriteStartObject inside WriteService8021x
                // makes that object this property's value.
                writer.WritePropertyName("service_8021x");
                WriteService8021x(writer, value.service_8021x);

                writer.WriteStartArray("service");
                foreach (var service in value.service)
                {
                    WriteCertService(writer, service);
                }

                writer.WriteEndArray();

                writer.WriteEndObject();
            }
        }

        public class SotiConfigConverter : JsonConverter<SMART_SOTI_CONFIG_VER1>
        {
            public override SMART_SOTI_CONFIG_VER1 Read(ref Utf8JsonReader reader,
                Type typeToConvert, JsonSerializerOptions options)
            {
                if (reader.TokenType == JsonTokenType.StartArray)
                {
                    return ReadFromArray(ref reader, options);
                }

                return ReadFromObject(ref reader, options);
            }

            private static SMART_SOTI_CONFIG_VER1 ReadFromArray(ref Utf8JsonReader reader,
                JsonSerializerOptions options)
            {
                if (reader.TokenType != JsonTokenType.StartArray)
                    throw new JsonException("Expected StartArray");

                using var doc = JsonDocument.ParseValue(ref reader);
                var root = doc.RootElement;

                // The first six positions are indexed directly and throw IndexOutOfRangeException
                // when absent, while positions 6 to 12 use the bounds-checked overload. A
                // six-element array is therefore accepted with the remaining buffers zeroed, but a
                // five-element one throws.
                var b_on_net_soti = ReadBoolAsInt(root[0]);
                // Every text field here, the certificate and key fields included, is a 32-byte
                // buffer, so anything longer than 32 UTF-8 bytes is truncated.
                var host = ReadByteArray(root[1], 32);
                // port and qos use GetInt32 and must be integral numbers; a boolean or string
                // throws.
                var port = root[2].GetInt32();
                var qos = root[3].GetInt32();
                var use_tls = ReadBoolAsInt(root[4]);
                var tenant_id = ReadByteArray(root[5], 32);
                var user_name = ReadByteArray(root, 6, 32);
                var password = ReadByteArray(root, 7, 32);
                var fs_ca_cert = ReadByteArray(root, 8, 32);
                var mqtt_ca_cert = ReadByteArray(root, 9, 32);
                var client_cert = ReadByteArray(root, 10, 32);
                var client_key = ReadByteArray(root, 11, 32);
                var client_key_password = ReadByteArray(root, 12, 32);

                return new SMART_SOTI_CONFIG_VER1
                {
                    b_on_net_soti = b_on_net_soti,
                    host = host,
                    port = port,
                    qos = qos,
                    use_tls = use_tls,
                    tenant_id = tenant_id,
                    user_name = user_name,
                    password = password,
                    fs_ca_cert = fs_ca_cert,
                    mqtt_ca_cert = mqtt_ca_cert,
                    client_cert = client_cert,
                    client_key = client_key,
                    client_key_password = client_key_password
                };
            }

            private static SMART_SOTI_CONFIG_VER1 ReadFromObject(ref Utf8JsonReader reader,
                JsonSerializerOptions options)
            {
                using var doc = JsonDocument.ParseValue(ref reader);
                var root = doc.RootElement;

                // The object form requires all 13 properties, unlike the array form, whose last
                // seven positions are optional.
                var b_on_net_soti = ReadBoolAsInt(root.GetProperty("b_on_net_soti"));
                var host = ReadByteArray(root.GetProperty("host"), 32);
                var port = root.GetProperty("port").GetInt32();
                var qos = root.GetProperty("qos").GetInt32();
                var use_tls = ReadBoolAsInt(root.GetProperty("use_tls"));
                var tenant_id = ReadByteArray(root.GetProperty("tenant_id"), 32);
                var user_name = ReadByteArray(root.GetProperty("user_name"), 32);
                var password = ReadByteArray(root.GetProperty("password"), 32);
                var fs_ca_cert = ReadByteArray(root.GetProperty("fs_ca_cert"), 32);
                var mqtt_ca_cert = ReadByteArray(root.GetProperty("mqtt_ca_cert"), 32);
                var client_cert = ReadByteArray(root.GetProperty("client_cert"), 32);
                var client_key = ReadByteArray(root.GetProperty("client_key"), 32);
                var client_key_password = ReadByteArray(root.GetProperty("client_key_password"), 32);

                return new SMART_SOTI_CONFIG_VER1
                {
                    b_on_net_soti = b_on_net_soti,
                    host = host,
                    port = port,
                    qos = qos,
                    use_tls = use_tls,
                    tenant_id = tenant_id,
                    user_name = user_name,
                    password = password,
                    fs_ca_cert = fs_ca_cert,
                    mqtt_ca_cert = mqtt_ca_cert,
                    client_cert = client_cert,
                    client_key = client_key,
                    client_key_password = client_key_password
                };
            }

            public override void Write(Utf8JsonWriter writer, SMART_SOTI_CONFIG_VER1 value,
                JsonSerializerOptions options)
            {
                // Every text buffer is written through WriteEncodedString, so trailing zeros are
                // trimmed and characters outside printable ASCII and line breaks are dropped from
                // the output.
                writer.WriteStartObject();
                WriteBoolAsNumber(writer, "b_on_net_soti", value.b_on_net_soti);
                WriteEncodedString(writer, "host", value.host, 0);
                writer.WriteNumber("port", value.port);
                writer.WriteNumber("qos", value.qos);
                WriteBoolAsNumber(writer, "use_tls", value.use_tls);
                WriteEncodedString(writer, "tenant_id", value.tenant_id, 0);
                WriteEncodedString(writer, "user_name", value.user_name, 0);
                WriteEncodedString(writer, "password", value.password, 0);
                WriteEncodedString(writer, "fs_ca_cert", value.fs_ca_cert, 0);
                WriteEncodedString(writer, "mqtt_ca_cert", value.mqtt_ca_cert, 0);
                WriteEncodedString(writer, "client_cert", value.client_cert, 0);
                WriteEncodedString(writer, "client_key", value.client_key, 0);
                WriteEncodedString(writer, "client_key_password", value.client_key_password, 0);
                writer.WriteEndObject();
            }
        }
    }
}
