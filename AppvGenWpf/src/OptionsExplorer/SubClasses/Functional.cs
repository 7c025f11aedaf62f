using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace AppvGenWpf.OptionsExplorer.SubClasses.Functional
{
    /// <summary>
    /// The ruleset's rules joined to their conditions and areas, as the search reads them.
    /// </summary>
    public static class ParsedRule
    {
        public class RuleItem
        {
            public ulong Id { get; set; }
            public Condition Inclusion { get; set; }
            public List<SrchArea> AreaList { get; set; }
        }

        public class SectionCollection
        {
            /// <summary>
            /// The rules of the sections for which use says true, and every exclusion that is on.
            /// </summary>
            public SectionCollection(RuleMgr ruleset, System.Func<ulong, bool> use, IEnumerable<Exclusion> more)
            {
                RuleCollection = ruleset.Rules.Where(r => use(r.Section)).Select(r => new RuleItem
                {
                    Id = r.Id,
                    Inclusion = ruleset.Conditions.First(c => c.Id == r.Condition),
                    AreaList = ruleset.Areas.Where(a => r.Areas.Contains(a.Id)).ToList()
                }).ToList();
                ExclusionCollection = ruleset.Exclusions.Concat(more).Where(x => x.State).ToList();
            }

            public List<RuleItem> RuleCollection { get; private set; }
            public List<Exclusion> ExclusionCollection { get; private set; }
        }
    }

    /// <summary>
    /// A search expression: exact text or a regular expression, in which the search puts the
    /// names the package's history holds for %USERNAME%, %COMPUTERNAME% and %DOMAIN%.
    /// </summary>
    public class Condition
    {
        [XmlAttribute] public ulong Id { get; set; }
        [XmlAttribute("Type")] public SrchType ExpressionType { get; set; }
        [XmlAttribute] public bool IgnoreCase { get; set; }
        [XmlAttribute] public bool MultiLine { get; set; }
        [XmlText] public string Expression { get; set; }

        [XmlIgnore]
        public string Needle
        {
            get { return Expression; }
        }
    }

    /// <summary>
    /// A folder (FS) or registry key (REG) left out of the search; a recursive one with all below it.
    /// </summary>
    public class Exclusion
    {
        [XmlAttribute("Type")] public AreaType ExclusionType { get; set; }
        [XmlAttribute] public string Path { get; set; }
        [XmlAttribute] public bool Recursive { get; set; }
        [XmlAttribute] public bool State { get; set; }
    }

    /// <summary>
    /// A folder (FS) or registry key (REG) that rules search; FS areas name the file extensions searched.
    /// </summary>
    public class SrchArea
    {
        [XmlAttribute] public ulong Id { get; set; }
        [XmlAttribute("Type")] public AreaType InclusionType { get; set; }
        [XmlAttribute] public string Path { get; set; }
        [XmlAttribute] public bool Recursive { get; set; }
        [XmlElement("Extension")] public List<Extension> Extensions { get; set; }

        public SrchArea()
        {
            Extensions = new List<Extension>();
        }
    }

    /// <summary>
    /// "*" stands for every extension, "." for files without one.
    /// </summary>
    public class Extension
    {
        [XmlAttribute] public bool State { get; set; }
        [XmlText] public string Value { get; set; }
    }

    /// <summary>
    /// The rule that matched (MatchId) and the text it matched.
    /// </summary>
    public class MatchList
    {
        [XmlAttribute] public ulong MatchId { get; set; }
        [XmlText] public string Value { get; set; }
    }

    /// <summary>
    /// The matching line and the file's name.
    /// </summary>
    public class FileEntity
    {
        [XmlAttribute] public ulong Line { get; set; }
        [XmlText] public string Value { get; set; }
    }

    /// <summary>
    /// A hit in a file of the package; Path is the file's folder.
    /// </summary>
    public class FileItems
    {
        [XmlAttribute] public bool Active { get; set; }
        [XmlAttribute] public string Path { get; set; }
        public MatchList Match { get; set; }
        public FileEntity File { get; set; }
    }

    /// <summary>
    /// A hit in the package's registry: in a key's path (no Name), a value's name (no Value) or its data.
    /// </summary>
    public class RegistryItems
    {
        [XmlAttribute] public bool Active { get; set; }
        [XmlAttribute] public string Path { get; set; }
        [XmlAttribute] public string Name { get; set; }
        public MatchList Match { get; set; }
        public string Value { get; set; }
    }
}
