using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Docu_Generator.Common.Configuration;
using Docu_Generator.Common.Extensions;
using Docu_Generator.Common.Interfaces;
using Docu_Generator.Common.Model;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;

namespace Docu_Generator.Common
{
    /// <summary>
    /// A Word document (.docx) made from a template (.docx or .dotx), or a blank one when no
    /// template is given. The template is read into memory and never changed.
    /// </summary>
    public class WordDocument : IDocument
    {
        // 16 cm: the widest image outside a table, in EMU (914400 an inch, 9525 a pixel at 96 dpi).
        private const long MaxImageWidth = 5760000L;

        private const long EmuPerPixel = 9525L;

        /// <summary>
        /// Holds the whole package. The template is copied in, so saving never touches the template
        /// file.
        /// </summary>
        private readonly MemoryStream stream = new MemoryStream();

        private readonly WordprocessingDocument document;

        private readonly string templatePath;

        /// <summary>
        /// Highest drawing id in use. Each new image takes the next one, keeping ids unique in the
        /// document.
        /// </summary>
        private uint lastDrawingId;

        public WordDocument(string templatePath)
        {
            this.templatePath = templatePath;
            if (string.IsNullOrEmpty(templatePath))
            {
                // A blank document needs a main part with an empty body before anything can be
                // inserted.
                this.document = WordprocessingDocument.Create(this.stream, WordprocessingDocumentType.Document);
                this.document.AddMainDocumentPart().Document = new Document(new Body());
            }
            else
            {
                var bytes = File.ReadAllBytes(templatePath);
                this.stream.Write(bytes, 0, bytes.Length);
                // Opened for editing in memory only.
                this.document = WordprocessingDocument.Open(this.stream, true);
            }
        }

        private Body Body
        {
            get { return this.document.MainDocumentPart.Document.Body; }
        }

        /// <summary>
        /// Finds the first row, tables in document order with nested ones included, that has cells
        /// but no text and no drawing.
        /// </summary>
        public bool GetTable(ref TableInsertPosition position)
        {
            var tables = this.Body.Descendants<Table>().ToList();
            for (int table = 0; table < tables.Count; table++)
            {
                var rows = tables[table].Elements<TableRow>().ToList();
                for (int row = 0; row < rows.Count; row++)
                {
                    if (rows[row].Elements<TableCell>().Any() && string.IsNullOrWhiteSpace(rows[row].InnerText) && !rows[row].Descendants<Drawing>().Any())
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
            return this.Body.Descendants<Paragraph>().Any(paragraph => paragraph.InnerText.Contains(text));
        }

        /// <summary>
        /// Counts as protected if the template file is read-only, if the settings hold write
        /// protection, or if document protection is enforced.
        /// </summary>
        public bool IsWriteProtected()
        {
            if (!string.IsNullOrEmpty(this.templatePath) && (File.GetAttributes(this.templatePath) & FileAttributes.ReadOnly) != 0)
            {
                return true;
            }

            var settingsPart = this.document.MainDocumentPart.DocumentSettingsPart;
            if (settingsPart == null)
            {
                return false;
            }

            var protection = settingsPart.Settings.GetFirstChild<DocumentProtection>();
            return settingsPart.Settings.GetFirstChild<WriteProtection>() != null
                || (protection != null && protection.Enforcement != null && protection.Enforcement.Value);
        }

        public void InsertScreenshots(IList<ScreenshotItem> screenshots)
        {
            // New ids start above the highest one in the template. With no drawings the first new
            // id is 1.
            this.lastDrawingId = this.document.MainDocumentPart.Document.Descendants<DW.DocProperties>().Select(properties => properties.Id.Value).DefaultIfEmpty(0U).Max();
            var position = default(TableInsertPosition);
            if (this.GetTable(ref position))
            {
                // The indexes resolve to the same row GetTable found, since nothing has changed in
                // between.
                var row = this.Body.Descendants<Table>().ElementAt(position.TableIndex).Elements<TableRow>().ElementAt(position.RowIndex);
                foreach (var screenshot in screenshots)
                {
                    var copy = (TableRow)row.CloneNode(true);
                    var cells = copy.Elements<TableCell>().ToList();
                    // Only paragraphs are cleared, so the copy keeps its cell properties.
                    cells[0].RemoveAllChildren<Paragraph>();
                    // The image is kept within the width of its cell.
                    cells[0].AppendChild(this.ImageParagraph(screenshot, WidthOf(cells[0])));
                    var textCell = cells.Count > 1 ? cells[1] : cells[0];
                    if (textCell != cells[0])
                    {
                        textCell.RemoveAllChildren<Paragraph>();
                    }

                    textCell.Append(TextParagraphs(screenshot));
                    // A table cell must end with a paragraph, so one is added when there are no
                    // text lines.
                    if (!textCell.Elements<Paragraph>().Any())
                    {
                        textCell.AppendChild(new Paragraph());
                    }

                    row.InsertBeforeSelf(copy);
                }

                row.Remove();
                return;
            }

            var blocks = screenshots.SelectMany(screenshot => new[] { this.ImageParagraph(screenshot, MaxImageWidth) }.Concat(TextParagraphs(screenshot))).ToList();
            var mark = this.Body.Descendants<Paragraph>().FirstOrDefault(paragraph => paragraph.InnerText.Contains(GeneralConfiguration.ScrMark));
            // Without a mark, the blocks go before the final section properties, which must stay
            // the last child of the body. With neither, they are appended.
            OpenXmlElement next = mark ?? (OpenXmlElement)this.Body.Elements<SectionProperties>().LastOrDefault();
            foreach (var block in blocks)
            {
                if (next != null)
                {
                    next.InsertBeforeSelf(block);
                }
                else
                {
                    this.Body.AppendChild(block);
                }
            }

            if (mark != null)
            {
                mark.Remove();
            }
        }

        public void Save(string path)
        {
            // The main part is made anew when the type changes: its changes are saved first.
            this.document.MainDocumentPart.Document.Save();
            // A template is saved as a document, so the result opens as a .docx.
            if (this.document.DocumentType == WordprocessingDocumentType.Template)
            {
                this.document.ChangeDocumentType(WordprocessingDocumentType.Document);
            }

            // Disposing writes the package into the stream, so the bytes are read only after that.
            this.document.Dispose();
            File.WriteAllBytes(path, this.stream.ToArray());
        }

        public void Dispose()
        {
            this.document.Dispose();
        }

        private static IEnumerable<Paragraph> TextParagraphs(ScreenshotItem screenshot)
        {
            return screenshot.GetTextLines().Select(line => new Paragraph(new Run(new Text(line) { Space = SpaceProcessingModeValues.Preserve })));
        }

        private static long WidthOf(TableCell cell)
        {
            var width = cell.TableCellProperties == null ? null : cell.TableCellProperties.TableCellWidth;
            long twips;
            // Only widths in twips (dxa) are used, at 635 EMU a twip: 1440 twips give 914400 EMU,
            // one inch. Other width types fall back to 16 cm.
            return width != null && width.Type != null && width.Type.Value == TableWidthUnitValues.Dxa && long.TryParse(width.Width, out twips) ? twips * 635 : MaxImageWidth;
        }

        private Paragraph ImageParagraph(ScreenshotItem screenshot, long maxWidth)
        {
            var data = screenshot.GetImageData();
            var imagePart = this.document.MainDocumentPart.AddImagePart(ImagePartType.Png);
            long width, height;
            using (var imageStream = new MemoryStream(data))
            {
                imagePart.FeedData(imageStream);
                imageStream.Position = 0;
                using (var image = System.Drawing.Image.FromStream(imageStream))
                {
                    // The size is taken at 96 dpi whatever the image's own resolution, so 1280
                    // pixels give 12192000 EMU.
                    width = image.Width * EmuPerPixel;
                    height = image.Height * EmuPerPixel;
                }
            }

            if (width > maxWidth)
            {
                // Height is scaled before width is clamped, which keeps the aspect ratio: 1280×720
                // px becomes 5760000×3240000 EMU.
                height = height * maxWidth / width;
                width = maxWidth;
            }

            uint id = ++this.lastDrawingId;
            var picture = new PIC.Picture(
                new PIC.NonVisualPictureProperties(new PIC.NonVisualDrawingProperties { Id = 0U, Name = Path.GetFileName(screenshot.Source) }, new PIC.NonVisualPictureDrawingProperties()),
                new PIC.BlipFill(new A.Blip { Embed = this.document.MainDocumentPart.GetIdOfPart(imagePart) }, new A.Stretch(new A.FillRectangle())),
                new PIC.ShapeProperties(
                    new A.Transform2D(new A.Offset { X = 0L, Y = 0L }, new A.Extents { Cx = width, Cy = height }),
                    new A.PresetGeometry(new A.AdjustValueList()) { Preset = A.ShapeTypeValues.Rectangle }));
            // An inline drawing flows with the text, with no gap around it.
            var inline = new DW.Inline(
                new DW.Extent { Cx = width, Cy = height },
                new DW.DocProperties { Id = id, Name = "Screenshot " + id },
                new A.Graphic(new A.GraphicData(picture) { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" }))
            {
                DistanceFromTop = 0U,
                DistanceFromBottom = 0U,
                DistanceFromLeft = 0U,
                DistanceFromRight = 0U
            };
            return new Paragraph(new Run(new Drawing(inline)));
        }
    }
}
