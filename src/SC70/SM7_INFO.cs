/*
 * Plain structs holding printer system details, device and connection details, and a printer list,
 * composed by nesting one struct inside another. The list and item types name their own
 * converters, so JSON passes through those instead of the default serializer, which by default
 * ignores public fields such as these.
 */
using System.Text.Json.Serialization;

namespace SC70
{
    /// <summary>
    /// A default instance holds null strings in both nested structs, since struct fields get no
    /// initializers.
    /// </summary>
    public struct SM7SYSINFO
    {
        public SM7_INFPRN printer;
        public SM7_INFLAMI laminator;
    }

    public struct SM7_INFPRN
    {
        public string ver;
        public string serial;
        public string hserial;
    }

    public struct SM7_INFLAMI
    {
        public bool installed;
        public string ver;
        public string serial;
    }

    public struct SM7PRINTERINFO
    {
        public SM7_STD std;
        public SM7_OPT opt;
    }

    public struct SM7_STD
    {
        public string name;
        public string id;
        public string dev;
        public int dev_type;
        public int pid;
        public SM7_USB usb;
        public SM7_NET net;
    }

    public struct SM7_USB
    {
        public string port;
        public string link;
        public bool is_bridge;
    }

    public struct SM7_NET
    {
        public string ver;
        public string ip;
        public int port;
        public bool is_ssl;
    }

    public struct SM7_OPT
    {
        public bool is_dual;
        public string ic1;
        public string ic2;
        public string rf1;
        public string rf2;
    }

    [JsonConverter(typeof(PrinterListConverter))]
    public struct SM7PRINTERLIST
    {
        /// <summary>
        /// Nothing here ties n to item.Length; keeping the two consistent is up to whoever fills
        /// the struct.
        /// </summary>
        public int n;
        public SM7PRINTERITEM[] item;
    }

    [JsonConverter(typeof(PrinterItemConverter))]
    public struct SM7PRINTERITEM
    {
        public string name;
        public string id;
        public string dev;
        public string desc;
        public int pid;
    }
}
