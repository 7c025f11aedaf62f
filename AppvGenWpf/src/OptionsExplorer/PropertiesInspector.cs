using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using AppvGenWpf.OptionsExplorer.SubClasses.Functional;

namespace AppvGenWpf.OptionsExplorer
{
    /// <summary>
    /// A ruleset file (Resources\OptionsExplorer.xml, or one the user picks) for the search for
    /// machine-specific values: its rules, and the hits of the last search, which the save writes
    /// beside the package.
    /// </summary>
    [XmlRoot("PropertiesInspector")]
    public class PropertiesInspector
    {
        public RuleMgr RuleMgr { get; set; }
        public OptExplorer OptExplorer { get; set; }

        public PropertiesInspector()
        {
            OptExplorer = new OptExplorer();
        }

        public static PropertiesInspector Deserialize(string path)
        {
            using (var reader = new StreamReader(path))
                return (PropertiesInspector)new XmlSerializer(typeof(PropertiesInspector)).Deserialize(reader);
        }

        public void Serialize(string path)
        {
            using (var writer = new StreamWriter(path))
                new XmlSerializer(typeof(PropertiesInspector)).Serialize(writer, this);
        }
    }

    /// <summary>
    /// Each rule searches its areas with its condition; the user turns rules on and off by their section.
    /// </summary>
    public class RuleMgr
    {
        public List<Rule> Rules { get; set; }
        public List<Condition> Conditions { get; set; }
        [XmlArrayItem("Area")] public List<SrchArea> Areas { get; set; }
        public List<Exclusion> Exclusions { get; set; }
        [XmlArrayItem("Section")] public List<RuleSection> Sections { get; set; }

        public RuleMgr()
        {
            Rules = new List<Rule>();
            Conditions = new List<Condition>();
            Areas = new List<SrchArea>();
            Exclusions = new List<Exclusion>();
            Sections = new List<RuleSection>();
        }
    }

    /// <summary>
    /// The rules with its Id in their Section are switched on and off together, under its Name.
    /// </summary>
    public class RuleSection
    {
        [XmlAttribute] public ulong Id { get; set; }
        [XmlAttribute] public string Name { get; set; }
    }

    public class Rule
    {
        [XmlAttribute] public ulong Id { get; set; }
        [XmlAttribute] public ulong Section { get; set; }
        [XmlAttribute] public ulong Condition { get; set; }
        [XmlAttribute] public ulong[] Areas { get; set; }
    }

    public class OptExplorer
    {
        public List<FileItems> FileCollection { get; set; }
        public List<RegistryItems> RegCollection { get; set; }

        public OptExplorer()
        {
            FileCollection = new List<FileItems>();
            RegCollection = new List<RegistryItems>();
        }
    }
}
