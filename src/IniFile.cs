/*
 * Reads and writes INI text as sections of key/value pairs, matching section and key names without
 * regard to case. Load replaces all content. The indexers add missing sections when read and give
 * an empty string for missing keys. Save writes the sections back in dictionary order, without the
 * file's comments.
 */
namespace TelriRio
{
    /// <summary>
    /// Plain INI file: [section] headers and key=value lines; ';' and '#' start comments.
    /// </summary>
    public class IniFile
    {
        private readonly Dictionary<string, IniSection> sections = new Dictionary<string, IniSection>(StringComparer.OrdinalIgnoreCase);

        public IniSection this[string section]
        {
            get
            {
                // Reading a section that does not exist adds an empty one, so the result is never
                // null and Save will write its header.
                if (!sections.TryGetValue(section, out var found))
                    sections[section] = found = new IniSection();
                return found;
            }
        }

        /// <summary>
        /// Throws when the file cannot be read; the caller decides what a missing file means.
        /// </summary>
        public void Load(string path)
        {
            var lines = File.ReadAllLines(path);
            // The sections are cleared only after the file has been read, so a read that throws
            // keeps the earlier content.
            sections.Clear();
            IniSection current = null;
            foreach (var raw in lines)
            {
                var line = raw.Trim();
                if (line.Length == 0 || line[0] == ';' || line[0] == '#')
                    continue;
                if (line[0] == '[' && line[^1] == ']')
                {
                    current = this[line[1..^1].Trim()];
                    continue;
                }
                int eq = line.IndexOf('=');
                // Each line is split at its first '=', so "a=b=c" gives key "a" and value "b=c".
                // Lines before any header, or that start with '=', are dropped, and a repeated key
                // keeps its last value.
                if (eq > 0 && current != null)
                    current[line[..eq].Trim()] = line[(eq + 1)..].Trim();
            }
        }

        public void Save(string path, FileMode mode)
        {
            using var writer = new StreamWriter(new FileStream(path, mode));
            foreach (var section in sections)
            {
                writer.WriteLine("[" + section.Key + "]");
                foreach (var pair in section.Value.Values)
                    writer.WriteLine(pair.Key + "=" + pair.Value);
            }
        }
    }

    public class IniSection
    {
        internal readonly Dictionary<string, string> Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// A missing key reads as an empty string.
        /// </summary>
        public string this[string key]
        {
            get { return Values.TryGetValue(key, out var value) ? value : string.Empty; }
            set { Values[key] = value; }
        }
    }
}
