using System;
using System.IO;
using System.Linq;
using AppvGenWpf.OptionsExplorer;
using AppvGenWpf.OptionsExplorer.SubClasses;
using AppvGenWpf.OptionsExplorer.SubClasses.Functional;
using Xunit;

namespace Tests.AppvGen
{
    public class OptionsExplorerTests
    {
        static readonly string Ruleset = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "OptionsExplorer.xml");

        [Fact]
        public void ShippedRulesetGivesTheSearchTheRulesOfTheSectionsThatAreOn()
        {
            var ruleset = PropertiesInspector.Deserialize(Ruleset);
            var user = new Exclusion { ExclusionType = AreaType.REG, Path = "REGISTRY\\USER", Recursive = true, State = true };
            // This exclusion is switched off. It shows that the ruleset's own exclusions do not
            // reach the collection built below.
            ruleset.RuleMgr.Exclusions.Add(new Exclusion { ExclusionType = AreaType.FS, Path = "%CSIDL_WINDOWS%", State = false });

            // Sections pass through the predicate, which here excludes only section 2. The
            // exclusions given here become the whole ExclusionCollection.
            var rules = new ParsedRule.SectionCollection(ruleset.RuleMgr, section => section != 2, new[] { user });

            Assert.Equal(new[] { "User names", "Computer names", "Domain names" }, ruleset.RuleMgr.Sections.Select(s => s.Name));
            Assert.Equal(new ulong[] { 1, 3 }, rules.RuleCollection.Select(r => r.Id));
            var rule = rules.RuleCollection[0];
            Assert.Equal("%USERNAME%", rule.Inclusion.Needle);
            Assert.Equal(SrchType.RegExp, rule.Inclusion.ExpressionType);
            Assert.True(rule.Inclusion.IgnoreCase);
            Assert.Equal(new[] { "%SFT_MNT%", "%CSIDL_" }, rule.AreaList.Select(a => a.Path));
            Assert.True(rule.AreaList.All(a => a.Recursive && a.InclusionType == AreaType.FS));
            Assert.Contains(rule.AreaList[0].Extensions, x => x.Value == "ini" && x.State);
            Assert.Equal(new[] { user }, rules.ExclusionCollection);
        }

        [Fact]
        public void SerializeKeepsTheRulesetAndTheHitsOfTheSearch()
        {
            var ruleset = PropertiesInspector.Deserialize(Ruleset);
            // Expression is written here and read back as Needle, so both must carry the same text
            // through the file.
            ruleset.RuleMgr.Conditions[0].Expression = @"(\b(jdoe)\b)";
            ruleset.OptExplorer.FileCollection.Add(new FileItems { Active = true, Path = "%SFT_MNT%\\Pkg", Match = new MatchList { MatchId = 1, Value = "jdoe" }, File = new FileEntity { Line = 3, Value = "a.ini" } });
            ruleset.OptExplorer.RegCollection.Add(new RegistryItems { Active = true, Path = "REGISTRY\\MACHINE\\SOFTWARE\\App", Name = "Owner", Match = new MatchList { MatchId = 1, Value = "jdoe" }, Value = "jdoe" });
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");

            ruleset.Serialize(path);
            var read = PropertiesInspector.Deserialize(path);

            Assert.Equal(@"(\b(jdoe)\b)", read.RuleMgr.Conditions[0].Needle);
            Assert.Equal(new ulong[] { 1, 2 }, read.RuleMgr.Rules[0].Areas);
            Assert.Equal(3, read.RuleMgr.Sections.Count);
            var file = read.OptExplorer.FileCollection.Single();
            // MatchId and Line come back as ulong, so the expected values are 1UL and 3UL.
            Assert.Equal(new object[] { "%SFT_MNT%\\Pkg", 1UL, "jdoe", 3UL, "a.ini" }, new object[] { file.Path, file.Match.MatchId, file.Match.Value, file.File.Line, file.File.Value });
            var value = read.OptExplorer.RegCollection.Single();
            Assert.Equal(new[] { "REGISTRY\\MACHINE\\SOFTWARE\\App", "Owner", "jdoe", "jdoe" }, new[] { value.Path, value.Name, value.Match.Value, value.Value });
        }
    }
}
