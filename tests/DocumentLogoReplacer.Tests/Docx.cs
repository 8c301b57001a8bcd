using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;
using WP = DocumentFormat.OpenXml.Drawing.Wordprocessing;

namespace DocumentLogoReplacer.Tests
{
    /// <summary>
    /// Builds small .docx files of coloured pictures, and reads back which picture stands where.
    /// A layout reads "body | header ; header | footer ; footer", each story a list of pictures:
    /// I:red an inline red one; S:red, T:red, N:red a floating red one with a square, tight or
    /// no (plain) wrap. Headers and footers are the primary, first page and even pages ones.
    /// </summary>
    static class Docx
    {
        static readonly Dictionary<string, string> colours = new Dictionary<string, string>();
        static readonly W.HeaderFooterValues[] kinds = { W.HeaderFooterValues.Default, W.HeaderFooterValues.First, W.HeaderFooterValues.Even };

        public static string Picture(string colour)
        {
            string path = Path.Combine(Path.GetTempPath(), "docx-" + colour + ".png");
            using (Bitmap bitmap = new Bitmap(4, 2))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap)) graphics.Clear(Color.FromName(colour));
                bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            }
            colours[Convert.ToBase64String(File.ReadAllBytes(path))] = colour;
            return path;
        }

        public static string Create(string layout)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".docx");
            string[] stories = layout.Split('|');
            using (WordprocessingDocument package = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
            {
                MainDocumentPart main = package.AddMainDocumentPart();
                W.SectionProperties section = new W.SectionProperties();
                main.Document = new W.Document(new W.Body(Paragraphs(main, stories[0])));
                for (int i = 1; i < stories.Length; i++)
                {
                    string[] parts = stories[i].Split(';');
                    for (int k = 0; k < parts.Length; k++)
                    {
                        OpenXmlPart part;
                        if (i == 1) { HeaderPart header = main.AddNewPart<HeaderPart>(); header.Header = new W.Header(Paragraphs(header, parts[k])); part = header; }
                        else { FooterPart footer = main.AddNewPart<FooterPart>(); footer.Footer = new W.Footer(Paragraphs(footer, parts[k])); part = footer; }
                        W.HeaderFooterReferenceType reference = i == 1 ? (W.HeaderFooterReferenceType)new W.HeaderReference() : new W.FooterReference();
                        reference.Type = kinds[k];
                        reference.Id = main.GetIdOfPart(part);
                        section.Append(reference);
                    }
                }
                main.Document.Body.Append(section);
            }
            return path;
        }

        static W.Paragraph[] Paragraphs(OpenXmlPart part, string story)
        {
            string[] tokens = story.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            W.Paragraph[] paragraphs = new W.Paragraph[Math.Max(1, tokens.Length)];
            paragraphs[0] = new W.Paragraph();
            for (int i = 0; i < tokens.Length; i++)
            {
                ImagePart image = part.AddNewPart<ImagePart>("image/png", "img" + i);
                using (FileStream stream = File.OpenRead(Picture(tokens[i].Substring(2)))) image.FeedData(stream);
                string wrap = tokens[i][0] == 'S' ? "<wp:wrapSquare wrapText=\"bothSides\"/>" : tokens[i][0] == 'T'
                    ? "<wp:wrapTight wrapText=\"left\"><wp:wrapPolygon edited=\"0\"><wp:start x=\"0\" y=\"0\"/><wp:lineTo x=\"0\" y=\"21600\"/></wp:wrapPolygon></wp:wrapTight>" : "<wp:wrapNone/>";
                string picture = "<wp:docPr id=\"" + (i + 1) + "\" name=\"Picture\"/><a:graphic><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\">"
                    + "<pic:pic><pic:blipFill><a:blip r:embed=\"img" + i + "\"/></pic:blipFill></pic:pic></a:graphicData></a:graphic>";
                string xml = tokens[i][0] == 'I' ? "<wp:inline><wp:extent cx=\"254000\" cy=\"127000\"/>" + picture + "</wp:inline>"
                    : "<wp:anchor distT=\"0\" distB=\"0\" distL=\"114300\" distR=\"114300\" simplePos=\"0\" relativeHeight=\"" + (i + 1) + "\" behindDoc=\"0\" locked=\"0\" layoutInCell=\"1\" allowOverlap=\"1\">"
                    + "<wp:simplePos x=\"0\" y=\"0\"/><wp:positionH relativeFrom=\"column\"><wp:posOffset>12700</wp:posOffset></wp:positionH>"
                    + "<wp:positionV relativeFrom=\"paragraph\"><wp:posOffset>25400</wp:posOffset></wp:positionV><wp:extent cx=\"254000\" cy=\"127000\"/>" + wrap + picture + "</wp:anchor>";
                paragraphs[i] = new W.Paragraph(new W.Run(new W.Drawing("<w:drawing xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\" xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\" "
                    + "xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" xmlns:pic=\"http://schemas.openxmlformats.org/drawingml/2006/picture\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\">" + xml + "</w:drawing>")));
            }
            return paragraphs;
        }

        /// <summary>
        /// The layout of a saved document, in the form Create takes, pictures in text order.
        /// </summary>
        public static string Read(string path)
        {
            using (WordprocessingDocument package = WordprocessingDocument.Open(path, false))
            {
                MainDocumentPart main = package.MainDocumentPart;
                W.SectionProperties section = main.Document.Body.Elements<W.SectionProperties>().Single();
                string headers = string.Join(" ;", section.Elements<W.HeaderReference>().Select(r => Story(main.GetPartById(r.Id))));
                string footers = string.Join(" ;", section.Elements<W.FooterReference>().Select(r => Story(main.GetPartById(r.Id))));
                return (Story(main) + " |" + headers + " |" + footers).Trim();
            }
        }

        static string Story(OpenXmlPart part)
        {
            string story = "";
            foreach (W.Drawing drawing in part.RootElement.Descendants<W.Drawing>())
            {
                OpenXmlElement wrap = drawing.Anchor == null ? null : drawing.Anchor.ChildElements.FirstOrDefault(e => e.LocalName.StartsWith("wrap"));
                string kind = wrap == null ? "I" : wrap is WP.WrapSquare ? "S" : wrap is WP.WrapTight ? "T" : "N";
                ImagePart image = (ImagePart)part.GetPartById(drawing.Descendants<DocumentFormat.OpenXml.Drawing.Blip>().First().Embed);
                using (Stream stream = image.GetStream())
                using (MemoryStream bytes = new MemoryStream())
                {
                    stream.CopyTo(bytes);
                    story += " " + kind + ":" + colours[Convert.ToBase64String(bytes.ToArray())];
                }
            }
            return story;
        }
    }
}
