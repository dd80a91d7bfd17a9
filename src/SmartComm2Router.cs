/*
 * Smart router over SmartComm2Service. It reuses the core registration, replaces the three open
 * commands with match-method variants, adds two fan commands, forwards preview requests to the
 * service, and can write the command table to a text file.
 */
using System.Text;

namespace TelriRio
{
    internal class SmartComm2Router : SC2CoreRouter, IPreviewProvider, IExportMap
    {
        readonly SmartComm2Service smart2_service;
        protected override void RegisterSpecific() {
            CommandMap[func_header + "OpenDevice"] = (JsonArrayOperation)smart2_service.OpenDeviceWithMatchMethod;
            CommandMap[func_header + "DCLOpenDevice"] = (JsonArrayOperation)smart2_service.DCLOpenDeviceWithMatchMethod;
            CommandMap[func_header + "DCLOpenDeviceEx"] = (JsonArrayOperation)smart2_service.DCLOpenDeviceExWithMatchMethod;
            CommandMap.Add(func_header + "Fan1Off", (JsonArrayOperation)smart2_service.Fan1Off);
            CommandMap.Add(func_header + "Fan2Off", (JsonArrayOperation)smart2_service.Fan2Off);
        }

        public SmartComm2Router(SmartComm2Service _smart2_service) {
            smart2_service = _smart2_service;
            common_service = _smart2_service;
            func_header = "Smart";
            RegisterCore();
            RegisterSpecific();
        }

        public System.Drawing.Bitmap[] GetPreviewBitmaps(ref string console_error) {
            return smart2_service.GetPreviewBitmaps(ref console_error);
        }

        public void ExportCommandMap() {
            // Sorted case-insensitively so the file lists commands in a stable order; each line
            // pairs the key with the bound method's name.
            var funcNames = CommandMap.Keys.OrderBy(x => x, StringComparer.OrdinalIgnoreCase).ToList();
            var sb = new StringBuilder();

            string path = "Opertaions.txt";
            sb.AppendLine("# Available Commands");
            sb.AppendLine($"# Generated: {DateTime.UtcNow:yyyy-MM-dd HH:mm:ss}Z");
            sb.AppendLine($"# Count: {funcNames.Count}");
            sb.AppendLine();

            foreach (var func_name in funcNames) {
                var m = CommandMap[func_name].Method;
                sb.AppendLine(func_name + ", " + m.Name);
            }

            // A relative path, so the file lands in the current working directory; false
            // overwrites any existing file, and the encoding writes no BOM.
            using (var sw = new StreamWriter(path, false, new UTF8Encoding(false))) {
                sw.Write(sb.ToString());
            }
        }
    }
}
