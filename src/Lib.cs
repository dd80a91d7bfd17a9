/*
 * Static helpers that turn command arguments into fixed-length byte buffers, split integers into
 * bytes, read UTF-16 strings from native pointers and search a WPF visual tree. The byte
 * converters share one contract: the buffer always has the requested length, unused trailing bytes
 * stay zero, more values than that length is an error, and each value is read as an int and cut to
 * its low 8 bits.
 */
using System.Text.Json.Nodes;

namespace TelriRio
{
    public partial class Lib
    {
        public const uint DLS_SUCCESS = 0;

        public static byte[] ConvertPartsToByteArray(
                string[] parts,
                int length) {
            // Fewer parts than length is allowed and the rest stay zero, e.g. ["1","2"] with
            // length 4 gives {1,2,0,0}.
            if (parts.Length > length)
                throw new ArgumentException($"Input value count ({parts.Length}) exceeds target length ({length}).");

            var bytes = new byte[length];
            int index = 0;

            foreach (var part in parts) {
                int iVal;
                try {
                    iVal = int.Parse(part);
                }
                catch (Exception ex) {
                    throw new FormatException(
                        "Array element is not a valid integer.", ex);
                }

                // The cast keeps only the low 8 bits, so "256" becomes 0 and "-1" becomes 255
                // instead of failing.
                bytes[index] = (byte)iVal;
                index++;
            }

            return bytes;
        }
        public static string ConvertPtrToCStringUni(nint str_ptr) {
            if (str_ptr == IntPtr.Zero) return string.Empty;

            string fullString = System.Runtime.InteropServices.Marshal.PtrToStringUni(str_ptr);
            if (string.IsNullOrEmpty(fullString)) return string.Empty;

            int nullTerminatorIndex = fullString.IndexOf('\0');
            if (nullTerminatorIndex >= 0) {
                fullString = fullString.Substring(0, nullTerminatorIndex);
            }
            return fullString.Trim();
        }
        public static byte[] ConvertStringToByteArray(
                        string input,
                        int length) {
            if (length < 0) throw new ArgumentOutOfRangeException(nameof(length));
            if (string.IsNullOrWhiteSpace(input)) return new byte[length];

            var str = input.Trim();

            // Skip brackets if exist.
            if (str.StartsWith("[") && str.EndsWith("]"))
                str = str.Substring(1, str.Length - 2);
            // "[]" reaches here empty and yields an all-zero buffer, whereas "1,,2" throws, since
            // its empty part fails int.Parse.
            if (string.IsNullOrWhiteSpace(str)) return new byte[length];
            return ConvertPartsToByteArray(str.Split(','), length);
        }
        public static byte[] ConvertJsonArrayToByteArray(JsonArray array, int length) {
            if (length < 0) throw new ArgumentOutOfRangeException(nameof(length));
            if (array == null || array.Count == 0) return new byte[length];
            if (array.Count > length)
                throw new ArgumentException($"Input array count ({array.Count}) exceeds target length ({length}).", nameof(array));

            var bytes = new byte[length];
            for (int i = 0; i < array.Count; i++) {
                // GetValue<int> fails on values such as the JSON string "5", and the failure is
                // rethrown as a FormatException carrying the index.
                var item = array[i] ?? throw new FormatException($"Array element at index {i} is null.");
                int iVal;
                try {
                    iVal = item.GetValue<int>();
                }
                catch (Exception ex) {
                    throw new FormatException($"Array element is not a valid integer at index {i}.", ex);
                }
                bytes[i] = (byte)iVal;
            }
            return bytes;
        }

        public static byte[] ConvertJsonNodeToByteArray(JsonNode node, int length) {
            if (node == null) return new byte[length];

            if (node is JsonArray array)
                return ConvertJsonArrayToByteArray(array, length);
            // A scalar must hold a JSON string such as "1,2,3" or "[1,2,3]"; GetValue<string>
            // throws on a JSON number rather than converting it.
            if (node is JsonValue value)
                return ConvertStringToByteArray(value.GetValue<string>(), length);
            throw new ArgumentException("Input node must be a JsonArray or string value.", nameof(node));
        }

        /// <summary>
        /// Low byte first: 0x01020304 gives {0x04,0x03,0x02,0x01}, and -1 gives four 0xFF bytes.
        /// </summary>
        public static byte[] SplitIntToBytes(int value) {
            return [
                (byte)(value & 0xFF),
                (byte)((value >> 8) & 0xFF),
                (byte)((value >> 16) & 0xFF),
                (byte)((value >> 24) & 0xFF)
            ];
        }

        /// <summary>
        /// Same order as SplitIntToBytes: 0x1234 gives {0x34,0x12}.
        /// </summary>
        public static byte[] SplitShortToBytes(short value) {
            return [
                (byte)(value & 0xFF),
                (byte)((value >> 8) & 0xFF)
            ];
        }

        /// <summary>
        /// Depth-first search of the visual tree for the first child of type T. T has no WPF
        /// constraint, so loading Lib needs no WPF assembly.
        /// </summary>
        public static T GetChildObject<T>(System.Windows.DependencyObject parent) where T : class {
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent); i++) {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                // Each child is tested before its own subtree is searched, so a match deep under
                // an earlier child wins over a direct match under a later one.
                var found = child as T ?? GetChildObject<T>(child);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
