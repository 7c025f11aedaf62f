using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Docu_Generator.Common.Configuration;
using Docu_Generator.Common.Extensions;
using Docu_Generator.Common.Interfaces;
using Docu_Generator.Common.Model;
using HtmlAgilityPack;

namespace Docu_Generator.Common
{
    /// <summary>
    /// An HTML document made from a template page, or a blank page when no template is given. Its
    /// images go to the folder "&lt;name&gt;_files" beside the document.
    /// </summary>
    public class HtmlDocument : IDocument
    {
        private readonly HtmlAgilityPack.HtmlDocument document = new HtmlAgilityPack.HtmlDocument();

        private readonly string templatePath;

        private readonly string outputPath;

        /// <param name="templatePath">The template page; empty for a blank page.</param>
        /// <param name="outputPath">Where the document is to be saved; empty when the template is only checked.</param>
        public HtmlDocument(string templatePath, string outputPath)
        {
            this.templatePath = templatePath;
            this.outputPath = outputPath;
            if (string.IsNullOrEmpty(templatePath))
            {
                // A blank page still gets a body, so screenshots appended later land inside it.
                this.document.LoadHtml("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"></head><body>\n</body></html>");
            }
            else
            {
                // The encoding is taken from the file's byte order mark when it has one.
                this.document.Load(templatePath, true);
            }
        }

        /// <summary>
        /// Finds the first row, tables in document order, that has cells but neither text nor
        /// images. Screenshots are copied into that row.
        /// </summary>
        public bool GetTable(ref TableInsertPosition position)
        {
            var tables = this.document.DocumentNode.Descendants("table").ToList();
            for (int table = 0; table < tables.Count; table++)
            {
                var rows = Rows(tables[table]);
                for (int row = 0; row < rows.Count; row++)
                {
                    // DeEntitize turns &nbsp; into a no-break space, which counts as white space,
                    // so such a row still counts as empty.
                    if (Cells(rows[row]).Any() && string.IsNullOrWhiteSpace(HtmlEntity.DeEntitize(rows[row].InnerText)) && !rows[row].Descendants("img").Any())
                    {
                        position = new TableInsertPosition(table, row);
                        return true;
                    }
                }
            }

            return false;
        }

        public bool ContainsText(string text)
        {
            return this.TextNodes().Any(node => node.InnerText.Contains(text));
        }

        public bool IsWriteProtected()
        {
            // Only the read-only attribute of the template counts, and a blank page is never
            // write-protected.
            return !string.IsNullOrEmpty(this.templatePath) && (File.GetAttributes(this.templatePath) & FileAttributes.ReadOnly) != 0;
        }

        public void InsertScreenshots(IList<ScreenshotItem> screenshots)
        {
            // For "report.html" the images go to "report_files" beside it, named 0001.png,
            // 0002.png and so on in screenshot order.
            var folderName = Path.GetFileNameWithoutExtension(this.outputPath) + "_files";
            var folder = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(this.outputPath)), folderName);
            Directory.CreateDirectory(folder);
            var images = new List<string>();
            for (int i = 0; i < screenshots.Count; i++)
            {
                var fileName = (i + 1).ToString("D4") + ".png";
                File.WriteAllBytes(Path.Combine(folder, fileName), screenshots[i].GetImageData());
                // The folder name is escaped for the src attribute; the numbered file names need
                // no escaping.
                images.Add(string.Format("<img src=\"{0}/{1}\" alt=\"{1}\" style=\"max-width:100%\">", Uri.EscapeDataString(folderName), fileName));
            }

            var position = default(TableInsertPosition);
            if (this.GetTable(ref position))
            {
                // The indexes resolve to the same row GetTable found, since the tree has not
                // changed in between.
                var row = Rows(this.document.DocumentNode.Descendants("table").ElementAt(position.TableIndex))[position.RowIndex];
                for (int i = 0; i < screenshots.Count; i++)
                {
                    // Each screenshot gets a copy of the empty row, inserted before it so the
                    // order is kept. The empty row itself is removed at the end.
                    var copy = row.CloneNode(true);
                    var cells = Cells(copy).ToList();
                    cells[0].InnerHtml = images[i];
                    // With one cell, image and text share it. Otherwise the first cell holds the
                    // image and the second the text.
                    var textCell = cells.Count > 1 ? cells[1] : cells[0];
                    textCell.InnerHtml = (textCell == cells[0] ? images[i] : string.Empty) + TextHtml(screenshots[i]);
                    row.ParentNode.InsertBefore(copy, row);
                }

                row.Remove();
                return;
            }

            var blocks = HtmlNode.CreateNode("<div></div>");
            blocks.InnerHtml = string.Concat(screenshots.Select((screenshot, i) => "<p>" + images[i] + "</p>\n" + TextHtml(screenshot)));
            var mark = this.TextNodes().FirstOrDefault(node => node.InnerText.Contains(GeneralConfiguration.ScrMark));
            if (mark == null)
            {
                // Without a mark, the screenshots go to the end of the body, or of the whole
                // document when it has no body.
                var body = this.document.DocumentNode.Descendants("body").FirstOrDefault() ?? this.document.DocumentNode;
                body.AppendChildren(blocks.ChildNodes);
                return;
            }

            // The element that holds the mark gives way to the screenshots, as a paragraph does in Word.
            var replaced = mark.ParentNode.Name == "body" ? mark : mark.ParentNode;
            foreach (var block in blocks.ChildNodes.ToList())
            {
                replaced.ParentNode.InsertBefore(block, replaced);
            }

            replaced.Remove();
        }

        public void Save(string path)
        {
            this.document.Save(path);
        }

        /// <summary>
        /// Nothing is held open: the page lives in memory.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Takes rows directly under the table or under its tbody. Rows of nested tables are left
        /// out.
        /// </summary>
        private static List<HtmlNode> Rows(HtmlNode table)
        {
            return table.ChildNodes.Where(node => node.Name == "tr").Concat(table.ChildNodes.Where(node => node.Name == "tbody").SelectMany(body => body.ChildNodes.Where(node => node.Name == "tr"))).ToList();
        }

        private static IEnumerable<HtmlNode> Cells(HtmlNode row)
        {
            return row.ChildNodes.Where(node => node.Name == "td" || node.Name == "th");
        }

        private static string TextHtml(ScreenshotItem screenshot)
        {
            var html = new StringBuilder();
            foreach (var line in screenshot.GetTextLines())
            {
                html.Append("<p>").Append(WebUtility.HtmlEncode(line)).Append("</p>\n");
            }

            return html.ToString();
        }

        private IEnumerable<HtmlNode> TextNodes()
        {
            // Text inside script and style elements is never matched.
            return this.document.DocumentNode.Descendants("#text").Where(node => node.ParentNode.Name != "script" && node.ParentNode.Name != "style");
        }
    }
}
