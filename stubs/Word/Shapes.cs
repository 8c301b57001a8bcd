// Stand-in for Word's automation objects: inline and floating pictures and their wrapping, read
// and written as DrawingML in a .docx package. It is no Word: it knows only the members that the
// program calls.
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;
using WP = DocumentFormat.OpenXml.Drawing.Wordprocessing;

namespace Word
{
    /// <summary>
    /// The inline pictures of a range, in text order.
    /// </summary>
    public class InlineShapes
    {
        private readonly Range range;

        internal InlineShapes(Range range)
        {
            this.range = range;
        }

        public int Count
        {
            get { return range.Story.Inline(range.Element).Count; }
        }

        /// <summary>
        /// Embeds the picture file as a new inline picture just before the given range, sized from
        /// its pixels at 96 dpi.
        /// </summary>
        public InlineShape AddPicture(object fileName, object linkToFile, object saveWithDocument, object range)
        {
            string file = Convert.ToString(fileName);
            long cx, cy;
            using (System.Drawing.Image picture = System.Drawing.Image.FromFile(file))
            {
                cx = picture.Width * 9525L;
                cy = picture.Height * 9525L;
            }
            Story story = this.range.Story;
            W.Drawing drawing = Story.Drawing("<wp:inline distT=\"0\" distB=\"0\" distL=\"0\" distR=\"0\"><wp:extent cx=\"" + cx + "\" cy=\"" + cy + "\"/>"
                + story.Graphic(file, story.Document.NextPictureId(), cx, cy) + "</wp:inline>");
            ((Range)range).Element.InsertBeforeSelf(new W.Run(drawing));
            return new InlineShape(story, drawing);
        }
    }

    /// <summary>
    /// Floating pictures, of one or more stories or of a range, in z-order from back to front.
    /// </summary>
    public class Shapes
    {
        private readonly List<Shape> shapes;

        internal Shapes(IEnumerable<Shape> shapes)
        {
            this.shapes = shapes.OrderBy(s => s.Drawing.Anchor.RelativeHeight.Value).ToList();
        }

        public int Count
        {
            get { return shapes.Count; }
        }

        internal Shape Item(int index)
        {
            return shapes[index - 1];
        }

        /// <summary>
        /// Embeds the picture file as a new floating picture in front of the others, in the
        /// anchor's story and paragraph at the given place and size in points, with a plain wrap.
        /// </summary>
        public Shape AddPicture(object fileName, object linkToFile, object saveWithDocument, object left, object top, object width, object height, object anchor)
        {
            Story story = ((Range)anchor).Story;
            uint front = shapes.Select(s => s.Drawing.Anchor.RelativeHeight.Value).DefaultIfEmpty(0u).Max() + 1;
            long cx = Emu(width), cy = Emu(height);
            W.Drawing drawing = Story.Drawing("<wp:anchor distT=\"0\" distB=\"0\" distL=\"0\" distR=\"0\" simplePos=\"0\" relativeHeight=\"" + front
                + "\" behindDoc=\"0\" locked=\"0\" layoutInCell=\"1\" allowOverlap=\"1\"><wp:simplePos x=\"0\" y=\"0\"/>"
                + "<wp:positionH relativeFrom=\"column\"><wp:posOffset>" + Emu(left) + "</wp:posOffset></wp:positionH>"
                + "<wp:positionV relativeFrom=\"paragraph\"><wp:posOffset>" + Emu(top) + "</wp:posOffset></wp:positionV>"
                + "<wp:extent cx=\"" + cx + "\" cy=\"" + cy + "\"/><wp:wrapNone/>"
                + story.Graphic(Convert.ToString(fileName), story.Document.NextPictureId(), cx, cy) + "</wp:anchor>");
            ((Range)anchor).Element.AppendChild(new W.Run(drawing));
            return new Shape(story, drawing);
        }

        internal static long Emu(object points)
        {
            return (long)Math.Round(Convert.ToDouble(points) * 12700);
        }
    }

    public abstract class Picture
    {
        internal readonly Story Story;
        internal readonly W.Drawing Drawing;

        internal Picture(Story story, W.Drawing drawing)
        {
            Story = story;
            Drawing = drawing;
        }

        public Application Application
        {
            get { return Application.Current; }
        }

        /// <summary>
        /// Makes this picture the application's selection.
        /// </summary>
        public void Select()
        {
            Application.Current.Selection.Select(Story, Drawing);
        }

        public void Delete()
        {
            Story.Remove(Drawing);
        }
    }

    public class InlineShape : Picture
    {
        internal InlineShape(Story story, W.Drawing drawing) : base(story, drawing)
        {
        }

        public Range Range
        {
            get { return new Range(Story, Drawing.Parent); }
        }
    }

    public class Shape : Picture
    {
        internal Shape(Story story, W.Drawing drawing) : base(story, drawing)
        {
        }

        public void Select(object replace)
        {
            Select();
        }

        public WrapFormat WrapFormat
        {
            get { return new WrapFormat(Drawing.Anchor); }
        }

        public float Top
        {
            get { return Points(Drawing.Anchor.VerticalPosition.PositionOffset); }
        }

        public float Left
        {
            get { return Points(Drawing.Anchor.HorizontalPosition.PositionOffset); }
        }

        public float Width
        {
            get { return Drawing.Anchor.Extent.Cx / 12700f; }
        }

        public float Height
        {
            get { return Drawing.Anchor.Extent.Cy / 12700f; }
        }

        /// <summary>
        /// The range of the paragraph that the picture is anchored in.
        /// </summary>
        public Range Anchor
        {
            get { return new Range(Story, Drawing.Ancestors<W.Paragraph>().First()); }
        }

        private static float Points(WP.PositionOffset offset)
        {
            return offset == null ? 0 : long.Parse(offset.Text) / 12700f;
        }
    }

    /// <summary>
    /// How text wraps around a floating picture; distances in points, Type and Side with Word's
    /// WdWrapType and WdWrapSideType numbers.
    /// </summary>
    public class WrapFormat
    {
        private static readonly string[] sides = { "bothSides", "left", "right", "largest" };
        private readonly WP.Anchor anchor;
        private int side;

        internal WrapFormat(WP.Anchor anchor)
        {
            this.anchor = anchor;
            side = Math.Max(0, Array.IndexOf(sides, Wrap().GetAttributes().FirstOrDefault(a => a.LocalName == "wrapText").Value));
        }

        public int AllowOverlap
        {
            get { return anchor.AllowOverlap != null && anchor.AllowOverlap.Value ? -1 : 0; }
            set { anchor.AllowOverlap = value != 0; }
        }

        public float DistanceTop
        {
            get { return anchor.DistanceFromTop / 12700f; }
            set { anchor.DistanceFromTop = (uint)Shapes.Emu(value); }
        }

        public float DistanceBottom
        {
            get { return anchor.DistanceFromBottom / 12700f; }
            set { anchor.DistanceFromBottom = (uint)Shapes.Emu(value); }
        }

        public float DistanceLeft
        {
            get { return anchor.DistanceFromLeft / 12700f; }
            set { anchor.DistanceFromLeft = (uint)Shapes.Emu(value); }
        }

        public float DistanceRight
        {
            get { return anchor.DistanceFromRight / 12700f; }
            set { anchor.DistanceFromRight = (uint)Shapes.Emu(value); }
        }

        /// <summary>
        /// 0 both sides, 1 left, 2 right, 3 largest. It is kept while the wrap has no sides.
        /// </summary>
        public int Side
        {
            get { return side; }
            set
            {
                side = value;
                if (Type <= 2) Wrap().SetAttribute(new OpenXmlAttribute("wrapText", "", sides[side]));
            }
        }

        /// <summary>
        /// 0 square, 1 tight, 2 through, 3 in front of text, 4 top and bottom, 5 behind text.
        /// </summary>
        public int Type
        {
            get
            {
                OpenXmlElement wrap = Wrap();
                if (wrap is WP.WrapSquare) return 0;
                if (wrap is WP.WrapTight) return 1;
                if (wrap is WP.WrapThrough) return 2;
                if (wrap is WP.WrapTopBottom) return 4;
                return anchor.BehindDoc != null && anchor.BehindDoc.Value ? 5 : 3;
            }
            set
            {
                OpenXmlElement wrap;
                if (value == 0) wrap = new WP.WrapSquare();
                else if (value == 1) wrap = new WP.WrapTight(Polygon());
                else if (value == 2) wrap = new WP.WrapThrough(Polygon());
                else if (value == 4) wrap = new WP.WrapTopBottom();
                else wrap = new WP.WrapNone();
                if (value <= 2) wrap.SetAttribute(new OpenXmlAttribute("wrapText", "", sides[side]));
                anchor.BehindDoc = value == 5;
                anchor.ReplaceChild(wrap, Wrap());
            }
        }

        private OpenXmlElement Wrap()
        {
            return anchor.ChildElements.First(e => e is WP.WrapSquare || e is WP.WrapTight || e is WP.WrapThrough || e is WP.WrapTopBottom || e is WP.WrapNone);
        }

        private static WP.WrapPolygon Polygon()
        {
            return new WP.WrapPolygon(new WP.StartPoint { X = 0, Y = 0 }, new WP.LineTo { X = 0, Y = 21600 },
                new WP.LineTo { X = 21600, Y = 21600 }, new WP.LineTo { X = 21600, Y = 0 }, new WP.LineTo { X = 0, Y = 0 }) { Edited = false };
        }
    }
}
