// Stand-in for the Ini library's IniFile class: reading and writing are handed on to the NuGet
// package ini-parser-netstandard, and every write is saved to the file at once.
using System.IO;
using IniParser;
using IniParser.Model;

namespace Ini
{
    public class IniFile
    {
        private readonly string path;
        private readonly FileIniDataParser parser = new FileIniDataParser();

        public string CurrentSection = "";

        public IniFile(string path)
        {
            this.path = path;
        }

        public bool Exists
        {
            get { return File.Exists(path); }
        }

        private IniData Load()
        {
            return Exists ? parser.ReadFile(path) : new IniData();
        }

        public bool ReadBool(string section, string key)
        {
            KeyDataCollection keys = Load()[section];
            bool value;
            return keys != null && bool.TryParse(keys[key], out value) && value;
        }

        public void WriteBool(string key, bool value)
        {
            WriteBool(CurrentSection, key, value);
        }

        public void WriteBool(string section, string key, bool value)
        {
            IniData data = Load();
            data.Sections.AddSection(section);
            data[section][key] = value.ToString();
            parser.WriteFile(path, data);
        }
    }
}
