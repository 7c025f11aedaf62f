using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Docu_Generator.Common;
using Docu_Generator.Common.Configuration;
using Docu_Generator.Common.Model;
using Docu_Generator.ViewModel;
using Xunit;
using Color = System.Drawing.Color;

namespace Tests.Docu
{
    /// <summary>
    /// A scenario of two screenshots with notes, written as a document or a package.
    /// </summary>
    [Collection("Docu")]
    public class DocumentTests
    {
        /// <summary>
        /// An RTF note with escaped characters, a bold run and a paragraph break. The documents
        /// must show it as the plain texts "Grüße" and "Zweite €Zeile", one paragraph each.
        /// </summary>
        private const string SecondNote = @"{\rtf1\ansi\ansicpg1252{\fonttbl{\f0 Arial;}}{\colortbl;\red0\green0\blue0;}\f0 Gr\'fc\'dfe\par {\b Zweite} \u8364?Zeile\par}";

        /// <summary>
        /// The process id keeps this folder apart from other runs. It also serves as the
        /// configuration folder, so settings and recent lists start empty.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "DocuDocumentTests" + System.Diagnostics.Process.GetCurrentProcess().Id);

        public DocumentTests()
        {
            // Set before GeneralConfiguration.Load, so the settings are read from the emptied
            // folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", this.folder);
            if (Directory.Exists(this.folder))
            {
                Directory.Delete(this.folder, true);
            }

            Directory.CreateDirectory(this.folder);
            GeneralConfiguration.Load();
            // The repository is one shared instance. The Docu collection runs these tests one
            // after another, and clearing it here leaves exactly the two screenshots below.
            ScreenshotRepository.Instance.Clear();
            ScreenshotRepository.Instance.Add(new ScreenshotItem { Source = this.Image("first.png", Color.Red), Annotation = "First note" });
            ScreenshotRepository.Instance.Add(new ScreenshotItem { Source = this.Image("second.png", Color.Blue), Annotation = SecondNote });
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TheScenarioGoesIntoAWordTemplateWhereItIsMarked(bool isTable)
        {
            var template = Path.Combine(this.folder, "template.dotx");
            using (var document = WordprocessingDocument.Create(template, DocumentFormat.OpenXml.WordprocessingDocumentType.Template))
            {
                // The table form marks the place with an empty row under a header row; the other
                // form uses a paragraph reading ScrMark.
                var mark = isTable ? (DocumentFormat.OpenXml.OpenXmlElement)new Table(Row("Screenshot", "Note"), Row(string.Empty, string.Empty)) : Text("ScrMark");
                document.AddMainDocumentPart().Document = new Document(new Body(Text("Intro"), mark, Text("End")));
            }

            var output = Path.Combine(this.folder, "scenario.docx");
            // false selects the Word writer; the HTML test passes true.
            SaveScenarioManager.WriteDocument(false, template, output);

            using (var document = WordprocessingDocument.Open(output, false))
            {
                Assert.Equal(DocumentFormat.OpenXml.WordprocessingDocumentType.Document, document.DocumentType);
                // One image part per screenshot.
                Assert.Equal(2, document.MainDocumentPart.ImageParts.Count());
                // Each paragraph reads as its text, or as [image] when it holds a drawing. Empty
                // paragraphs, such as the empty table cells, are dropped.
                var flow = document.MainDocumentPart.Document.Body.Descendants<Paragraph>()
                    .Select(paragraph => paragraph.Descendants<Drawing>().Any() ? "[image]" : paragraph.InnerText).Where(text => text.Length > 0);
                Assert.Equal(Expected(isTable, "[image]"), flow);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TheScenarioGoesIntoAnHtmlTemplateWhereItIsMarked(bool isTable)
        {
            var template = Path.Combine(this.folder, "template.html");
            var mark = isTable ? "<table><tr><th>Screenshot</th><th>Note</th></tr><tr><td></td><td> </td></tr></table>" : "<p>ScrMark</p>";
            File.WriteAllText(template, "<html><head><meta charset=\"utf-8\"></head><body><p>Intro</p>" + mark + "<p>End</p></body></html>");

            var output = Path.Combine(this.folder, "scenario.html");
            SaveScenarioManager.WriteDocument(true, template, output);

            var html = new HtmlAgilityPack.HtmlDocument();
            html.Load(output);
            var flow = html.DocumentNode.Descendants().Where(node => node.Name == "img" || (node.Name == "#text" && node.InnerText.Trim().Length > 0))
                .Select(node => node.Name == "img" ? node.GetAttributeValue("src", null) : HtmlAgilityPack.HtmlEntity.DeEntitize(node.InnerText).Trim());
            // Images go into a folder named after the output file, numbered from 0001 in scenario
            // order.
            Assert.Equal(Expected(isTable, "scenario_files/0001.png", "scenario_files/0002.png"), flow);
            // The image is copied byte for byte, not encoded again.
            Assert.Equal(File.ReadAllBytes(Path.Combine(this.folder, "second.png")), File.ReadAllBytes(Path.Combine(this.folder, "scenario_files", "0002.png")));
        }

        [Fact]
        public void ADscnPackageIsReadBackAsItWasWritten()
        {
            var first = ScreenshotRepository.Instance.Items[0];
            // Only the first item gets a mouse position and an action, so both a set value and an
            // unset (null) one must come back.
            first.MousePosition = new Point(3, 4);
            first.UserAction = "Left click on Button \"OK\" in \"Setup\"";
            var path = Path.Combine(this.folder, "scenario.dscn");
            DscnPackageManager.SaveDscnPackage(path);
            // Cleared so the items checked below come only from the loaded package.
            ScreenshotRepository.Instance.Clear();

            DscnPackageManager.LoadDscnPackage(path);

            var items = ScreenshotRepository.Instance.Items;
            Assert.Equal(new[] { "First note", SecondNote }, items.Select(item => item.Annotation));
            Assert.Equal(new Point(3, 4), items[0].MousePosition);
            Assert.Null(items[1].MousePosition);
            Assert.Equal(first.UserAction, items[0].UserAction);
            // The loaded item points at an image file of its own, whose bytes must match the
            // source.
            Assert.Equal(File.ReadAllBytes(Path.Combine(this.folder, "second.png")), File.ReadAllBytes(items[1].Source));
        }

        [Theory]
        [InlineData("marked", false, false)]
        [InlineData("unmarked", true, false)]
        [InlineData("protected", false, true)]
        [InlineData("unreadable", false, true)]
        public void TheSaveDialogTellsWhatIsWrongWithATemplate(string kind, bool isNoScr, bool isWriteProtected)
        {
            var template = Path.Combine(this.folder, kind + ".docx");
            // An unreadable template is expected to report as write-protected, not as unmarked.
            if (kind == "unreadable")
            {
                File.WriteAllText(template, "not a document");
            }
            else
            {
                using (var document = WordprocessingDocument.Create(template, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
                {
                    document.AddMainDocumentPart().Document = new Document(new Body(Text(kind == "marked" ? "Steps: ScrMark" : "Steps")));
                    if (kind == "protected")
                    {
                        document.MainDocumentPart.AddNewPart<DocumentSettingsPart>().Settings = new Settings(new DocumentProtection { Edit = DocumentProtectionValues.ReadOnly, Enforcement = true });
                    }
                }
            }

            var dialog = new SaveOptionsViewModel(null);
            var checkDone = new ManualResetEventSlim();
            int saveEnabledChanges = 0;
            dialog.PropertyChanged += (s, a) =>
            {
                // The check turns the inputs off, then on again when it is done.
                if (a.PropertyName == "IsSaveEnabled" && ++saveEnabledChanges == 2)
                {
                    checkDone.Set();
                }
            };
            // Setting the path starts the template check.
            dialog.TemplatePath = template;

            // The limit makes a check that never finishes fail the test instead of hanging it.
            Assert.True(checkDone.Wait(120000));
            Assert.Equal(isNoScr, dialog.IsNoScr);
            Assert.Equal(isWriteProtected, dialog.IsWriteProtected);
        }

        [Fact]
        public void TheFirstSaveDialogMarksADeletedRecentTemplate()
        {
            // Neither file exists. The flag is true for the HTML template, as in WriteDocument.
            RecentTemplateManager.Add(Path.Combine(this.folder, "deleted.docx"), false);
            RecentTemplateManager.Add(Path.Combine(this.folder, "deleted.html"), true);

            // With only deleted templates in the recent list, the dialog's path must read as
            // invalid.
            Assert.False(new FirstSaveOptionsViewModel(null).IsValidPath);
        }

        /// <summary>
        /// The intro, the table header in the table form, each screenshot followed by its note,
        /// then End. In Word both images read as [image], so secondImage defaults to firstImage.
        /// </summary>
        private static IEnumerable<string> Expected(bool isTable, string firstImage, string secondImage = null)
        {
            var head = isTable ? new[] { "Intro", "Screenshot", "Note" } : new[] { "Intro" };
            return head.Concat(new[] { firstImage, "First note", secondImage ?? firstImage, "Grüße", "Zweite €Zeile", "End" });
        }

        private static Paragraph Text(string text)
        {
            return new Paragraph(new Run(new DocumentFormat.OpenXml.Wordprocessing.Text(text)));
        }

        private static TableRow Row(params string[] cells)
        {
            return new TableRow(cells.Select(cell => new TableCell(Text(cell))));
        }

        private string Image(string name, Color color)
        {
            var path = Path.Combine(this.folder, name);
            // A 40×30 image in one colour, so the two screenshots differ in their bytes.
            using (var image = new Bitmap(40, 30))
            using (var graphics = Graphics.FromImage(image))
            {
                graphics.Clear(color);
                image.Save(path, ImageFormat.Png);
            }

            return path;
        }
    }
}
