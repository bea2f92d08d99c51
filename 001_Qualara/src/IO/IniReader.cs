using System;
using System.IO;
using System.Text;

namespace Qualara.IO
{
    /// <summary>
    /// Reads INI text: "[name]" lines open sections, "key=value" lines add properties to the
    /// current one (keys and values trimmed; properties before any section go to a section with
    /// an empty name), and blank lines and lines starting with ';' or '#' are skipped.
    /// </summary>
    public sealed class IniReader : IDisposable
    {
        private readonly TextReader reader;

        public IniReader(Stream stream)
        {
            reader = new StreamReader(stream, Encoding.UTF8, true);
        }

        public IniReader(string filePath)
        {
            reader = new StreamReader(filePath, Encoding.UTF8, true);
        }

        public Ini Read()
        {
            var ini = new Ini();
            var section = "";
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line[0] == ';' || line[0] == '#')
                {
                    continue;
                }

                if (line[0] == '[' && line[line.Length - 1] == ']')
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    if (ini.IndexOfSection(section) == -1)
                    {
                        ini.AddSection(new IniSection(section));
                    }

                    continue;
                }

                var eq = line.IndexOf('=');
                if (eq <= 0)
                {
                    throw new FormatException("Not an INI line: " + line);
                }

                ini.AddProperty(section, line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim());
            }

            return ini;
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
