// Stand-in for Word's automation objects: a document, its sections, headers, footers and ranges,
// kept as a .docx package in memory. It is no Word: it knows only the members that the program
// calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;
using WP = DocumentFormat.OpenXml.Drawing.Wordprocessing;

namespace Word
{
    public class Document
    {
        internal static Document Active;
        private readonly string path;
        private readonly WordprocessingDocument package;
        internal readonly Story Body;

        internal Document(string path)
        {
            byte[] bytes = File.ReadAllBytes(path);
            MemoryStream stream = new MemoryStream();
            stream.Write(bytes, 0, bytes.Length);
            package = WordprocessingDocument.Open(stream, true);
            this.path = path;
            Body = new Story(this, package.MainDocumentPart, package.MainDocumentPart.Document.Body);
            Active = this;
        }

        public Sections Sections()
        {
            return new Sections(this);
        }

        public Section Sections(int index)
        {
            return new Section(this, index);
        }

        public Range Content
        {
            get { return new Range(Body, Body.Root); }
        }

        public Shapes Shapes()
        {
            return new Shapes(Body.Floating(Body.Root));
        }

        public Shape Shapes(int index)
        {
            return Shapes().Item(index);
        }

        /// <summary>
        /// Saves the active document, the one opened last, over the file it came from.
        /// </summary>
        public static void Save()
        {
            using (FileStream file = new FileStream(Active.path, FileMode.Create))
            using (Active.package.Clone(file))
            {
            }
        }

        internal List<W.SectionProperties> SectionList()
        {
            return Body.Root.Descendants<W.SectionProperties>().ToList();
        }

        /// <summary>
        /// The header or footer of a kind (1 primary, 2 first page, 3 even pages) that a section
        /// shows: its own, else the nearest earlier section's, else an empty one.
        /// </summary>
        internal HeaderFooter Find<T>(int section, int index) where T : W.HeaderFooterReferenceType
        {
            W.HeaderFooterValues kind = new[] { W.HeaderFooterValues.Default, W.HeaderFooterValues.First, W.HeaderFooterValues.Even }[index - 1];
            List<W.SectionProperties> sections = SectionList();
            for (int i = Math.Min(section, sections.Count) - 1; i >= 0; i--)
            {
                T reference = sections[i].Elements<T>().FirstOrDefault(r => (r.Type ?? W.HeaderFooterValues.Default) == kind);
                if (reference != null)
                {
                    OpenXmlPart part = package.MainDocumentPart.GetPartById(reference.Id);
                    return new HeaderFooter(new Story(this, part, part.RootElement));
                }
            }
            return new HeaderFooter(new Story(this, null, new W.Header()));
        }

        /// <summary>
        /// The stories of all headers and footers, which share one collection of floating pictures.
        /// </summary>
        internal IEnumerable<Story> HeadersFooters()
        {
            return package.MainDocumentPart.HeaderParts.Cast<OpenXmlPart>().Concat(package.MainDocumentPart.FooterParts)
                .Select(p => new Story(this, p, p.RootElement));
        }

        internal uint NextPictureId()
        {
            IEnumerable<OpenXmlPart> parts = new OpenXmlPart[] { package.MainDocumentPart }
                .Concat(package.MainDocumentPart.HeaderParts).Concat(package.MainDocumentPart.FooterParts);
            return parts.SelectMany(p => p.RootElement.Descendants<WP.DocProperties>()).Select(p => p.Id.Value).DefaultIfEmpty(0u).Max() + 1;
        }
    }

    public class Sections
    {
        private readonly Document document;

        internal Sections(Document document)
        {
            this.document = document;
        }

        public int Count
        {
            get { return Math.Max(1, document.SectionList().Count); }
        }
    }

    public class Section
    {
        private readonly Document document;
        private readonly int index;

        internal Section(Document document, int index)
        {
            this.document = document;
            this.index = index;
        }

        public HeadersFooters Headers()
        {
            return new HeadersFooters();
        }

        public HeaderFooter Headers(int index)
        {
            return document.Find<W.HeaderReference>(this.index, index);
        }

        public HeadersFooters Footers()
        {
            return new HeadersFooters();
        }

        public HeaderFooter Footers(int index)
        {
            return document.Find<W.FooterReference>(this.index, index);
        }
    }

    /// <summary>
    /// A section's headers or footers: primary, first page and even pages.
    /// </summary>
    public class HeadersFooters
    {
        public int Count
        {
            get { return 3; }
        }
    }

    public class HeaderFooter
    {
        private readonly Story story;

        internal HeaderFooter(Story story)
        {
            this.story = story;
        }

        public Range Range
        {
            get { return new Range(story, story.Root); }
        }

        /// <summary>
        /// As in Word, the floating pictures of all headers and footers of the document, not only
        /// of this one.
        /// </summary>
        public Shapes Shapes()
        {
            return new Shapes(story.Document.HeadersFooters().SelectMany(s => s.Floating(s.Root)));
        }

        public Shape Shapes(int index)
        {
            return Shapes().Item(index);
        }
    }

    /// <summary>
    /// A part of a story's text: the whole story, a paragraph or the run of a picture.
    /// </summary>
    public class Range
    {
        internal readonly Story Story;
        internal readonly OpenXmlElement Element;

        internal Range(Story story, OpenXmlElement element)
        {
            Story = story;
            Element = element;
        }

        public InlineShapes InlineShapes()
        {
            return new InlineShapes(this);
        }

        public InlineShape InlineShapes(int index)
        {
            return new InlineShape(Story, Story.Inline(Element)[index - 1]);
        }

        /// <summary>
        /// The floating pictures anchored in this range.
        /// </summary>
        public Shapes ShapeRange()
        {
            return new Shapes(Story.Floating(Element));
        }

        public Shape ShapeRange(int index)
        {
            return ShapeRange().Item(index);
        }
    }

    /// <summary>
    /// The text of the body, of a header or of a footer, with the part that holds its pictures.
    /// </summary>
    internal class Story
    {
        internal readonly Document Document;
        internal readonly OpenXmlPart Part;
        internal readonly OpenXmlElement Root;

        internal Story(Document document, OpenXmlPart part, OpenXmlElement root)
        {
            Document = document;
            Part = part;
            Root = root;
        }

        internal List<W.Drawing> Inline(OpenXmlElement scope)
        {
            return scope.Descendants<W.Drawing>().Where(d => d.Inline != null).ToList();
        }

        internal IEnumerable<Shape> Floating(OpenXmlElement scope)
        {
            return scope.Descendants<W.Drawing>().Where(d => d.Anchor != null).Select(d => new Shape(this, d));
        }

        /// <summary>
        /// The place of an element in the text: each character, paragraph mark and inline picture
        /// before it counts one.
        /// </summary>
        internal int Position(OpenXmlElement target)
        {
            int position = 0;
            bool first = true;
            foreach (OpenXmlElement element in Root.Descendants())
            {
                if (element == target) break;
                if (element is W.Paragraph) { if (!first) position++; first = false; }
                else if (element is W.Text) position += ((W.Text)element).Text.Length;
                else if (element is W.TabChar || element is W.Break || element is W.CarriageReturn) position++;
                else if (element is W.Drawing && ((W.Drawing)element).Inline != null) position++;
            }
            return position;
        }

        internal void Remove(W.Drawing drawing)
        {
            OpenXmlElement run = drawing.Parent;
            drawing.Remove();
            if (run is W.Run && run.Elements().All(e => e is W.RunProperties)) run.Remove();
        }

        internal ImagePart Image(W.Drawing drawing)
        {
            return (ImagePart)Part.GetPartById(drawing.Descendants<DocumentFormat.OpenXml.Drawing.Blip>().First().Embed);
        }

        /// <summary>
        /// Embeds a picture file in this story's part and builds the picture's graphic, sized in
        /// EMU.
        /// </summary>
        internal string Graphic(string fileName, uint id, long cx, long cy)
        {
            string extension = Path.GetExtension(fileName).TrimStart('.').ToLowerInvariant();
            ImagePart image = Part.AddNewPart<ImagePart>("image/" + (extension == "jpg" ? "jpeg" : extension == "tif" ? "tiff" : extension), null);
            using (FileStream stream = File.OpenRead(fileName)) image.FeedData(stream);
            return "<wp:docPr id=\"" + id + "\" name=\"Picture " + id + "\"/><a:graphic><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\">"
                + "<pic:pic><pic:nvPicPr><pic:cNvPr id=\"0\" name=\"" + Path.GetFileName(fileName) + "\"/><pic:cNvPicPr/></pic:nvPicPr>"
                + "<pic:blipFill><a:blip r:embed=\"" + Part.GetIdOfPart(image) + "\"/><a:stretch><a:fillRect/></a:stretch></pic:blipFill>"
                + "<pic:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"" + cx + "\" cy=\"" + cy + "\"/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></pic:spPr>"
                + "</pic:pic></a:graphicData></a:graphic>";
        }

        internal static W.Drawing Drawing(string xml)
        {
            return new W.Drawing("<w:drawing xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\""
                + " xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\""
                + " xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\""
                + " xmlns:pic=\"http://schemas.openxmlformats.org/drawingml/2006/picture\""
                + " xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\">" + xml + "</w:drawing>");
        }
    }
}
