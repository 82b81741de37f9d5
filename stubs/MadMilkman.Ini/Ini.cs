// Stand-in for MadMilkman.Ini: IniFile, sections and keys with the members the mod calls, handing the
// reading and writing on to ini-parser-netstandard. Not the real library.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IniParser;
using IniParser.Model;

namespace MadMilkman.Ini
{
    public class IniFile
    {
        IniData data = new IniData();

        public IniFile() { Sections = new IniSectionCollection(data); }

        public IniSectionCollection Sections { get; private set; }

        public void Load(string filePath)
        {
            data = new FileIniDataParser().ReadFile(filePath);
            Sections = new IniSectionCollection(data);
        }

        public void Save(string filePath)
        {
            data.Configuration.AssigmentSpacer = "";
            new FileIniDataParser().WriteFile(filePath, data, new UTF8Encoding(false));
        }
    }

    /// <summary>A comment written on the line above its section or key.</summary>
    public class IniComment
    {
        readonly List<string> lines;
        internal IniComment(List<string> lines) { this.lines = lines; }

        public string Text
        {
            get { return string.Join("\n", lines); }
            set { lines.Clear(); lines.Add(value); }
        }
    }

    public class IniSectionCollection
    {
        readonly IniData data;
        internal IniSectionCollection(IniData data) { this.data = data; }

        public IniSection Add(string sectionName)
        {
            data.Sections.AddSection(sectionName);
            return this[sectionName];
        }

        public bool Contains(string sectionName) => data.Sections.ContainsSection(sectionName);

        public IniSection this[string sectionName]
        {
            get
            {
                SectionData section = data.Sections.GetSectionData(sectionName);
                return section == null ? null : new IniSection(section);
            }
        }
    }

    public class IniSection
    {
        internal IniSection(SectionData section)
        {
            Keys = new IniKeyCollection(section.Keys);
            // TrailingComment here wraps the parser's comment lines written above the section. In
            // MadMilkman.Ini those lines are the LeadingComment, and TrailingComment is the
            // comment after the item on its own line.
            TrailingComment = new IniComment(section.Comments);
        }

        public IniKeyCollection Keys { get; }
        public IniComment TrailingComment { get; }
    }

    public class IniKeyCollection : IEnumerable<IniKey>
    {
        readonly KeyDataCollection keys;
        internal IniKeyCollection(KeyDataCollection keys) { this.keys = keys; }

        public int Count => keys.Count;

        public IniKey Add(string keyName) => Add(keyName, "");

        public IniKey Add(string keyName, string value)
        {
            keys.AddKey(keyName, value);
            return this[keyName];
        }

        public bool Contains(string keyName) => keys.ContainsKey(keyName);

        public void RemoveAt(int index) => keys.RemoveKey(keys.ElementAt(index).KeyName);

        public IniKey this[string keyName]
        {
            get
            {
                KeyData key = keys.GetKeyData(keyName);
                return key == null ? null : new IniKey(key);
            }
        }

        public IEnumerator<IniKey> GetEnumerator() => keys.Select(k => new IniKey(k)).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class IniKey
    {
        readonly KeyData key;
        internal IniKey(KeyData key)
        {
            this.key = key;
            TrailingComment = new IniComment(key.Comments);
        }

        public string Value
        {
            get { return key.Value ?? ""; }
            set { key.Value = value; }
        }

        public IniComment TrailingComment { get; }
    }
}
