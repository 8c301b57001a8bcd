/*
 * Replaces a chosen picture in a Word document with the image file at ToFilepath, driving Word
 * entirely through late-bound COM calls made with reflection. PerformReplace opens the document in
 * OfficeHelper.WordApp and then, depending on ReplaceType, walks the headers or footers of every
 * section or the main body, and picks the picture whose 1-based position matches FromImageOrder,
 * counted from the first or from the last. An inline picture is replaced by adding the new image
 * at the old picture's range and then deleting the old one. A floating shape is replaced by
 * reading its position, size, anchor and wrap settings, deleting it, adding the new image with
 * those values and writing the wrap settings back. For the body, inline and floating pictures are
 * first gathered into one list so that GetShapeOrder can give each a position in a shared order;
 * the document is then saved, and the result is true, or false with a message in err.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

namespace DocumentLogoReplacer
{
    /// <summary>
    /// Callers set the public fields first and then call PerformReplace; the fields act as the
    /// settings for every document the instance processes.
    /// </summary>
    public class ImageReplace
    {
        /// <summary>
        /// Selects which part of each document PerformReplace searches: the headers of every
        /// section, the footers of every section, or the main body content.
        /// </summary>
        public enum ReplaceTypeEnum
        {
            Header = 0,
            Footer = 1,
            Body = 2,
        }
        /// <summary>
        /// Selects which kinds of pictures are considered: inline pictures that sit in the text
        /// flow, floating shapes, or both; with Both in the body, the two kinds share one combined
        /// numbering.
        /// </summary>
        public enum ImageTypeEnum
        {
            Both = 0,
            InlineShape = 1,
            Shape = 2,
        }
        /// <summary>
        /// Defaults to Header, so a caller that sets nothing else searches the section headers.
        /// </summary>
        public ReplaceTypeEnum ReplaceType = ReplaceTypeEnum.Header;
        /// <summary>
        /// With Both, header and footer ranges are searched once for inline pictures and once for
        /// shapes, and each kind is numbered on its own; only the body combines them.
        /// </summary>
        public ImageTypeEnum ImageType = ImageTypeEnum.Both;
        /// <summary>
        /// Set by PerformReplace from its filepath argument; this is the file that Word opens and
        /// that Save writes back to.
        /// </summary>
        public string DocumentFilepath = "";
        /// <summary>
        /// 1-based position of the picture to replace; the default -1 keeps every computed order at
        /// -1, which no loop index starting at 1 can equal, so nothing is replaced; 0 or a value
        /// above the picture count also matches nothing.
        /// </summary>
        public int FromImageOrder = -1;
        /// <summary>
        /// When true FromImageOrder counts from the first picture; when false it counts from the
        /// last, so 1 means the last picture and 2 the one before it.
        /// </summary>
        public bool FromStart = true;
        /// <summary>
        /// Path of the replacement image handed to every AddPicture call, with LinkToFile false and
        /// SaveWithDocument true, so the picture is embedded in the document.
        /// </summary>
        public string ToFilepath = "";
        public Bitmap FromImage = null;
        /// <summary>
        /// Cleared at the start of each PerformReplace and filled only by its catch block, so it
        /// describes just the latest call.
        /// </summary>
        public string err = "";
        private Object missing = Missing.Value;
        private Object yes = true;
        private Object no = false;

        /// <summary>
        /// These fields are set while PerformReplace runs and keep referring to the last document's
        /// Word objects after it returns.
        /// </summary>
        private Object oDocuments = null;
        private Object doc = null;
        private Object Shapes = null;
        private Object ShapesCount = null;
        private Object Shape = null;
        private Object Sections = null;
        private Object Headers = null;
        private Object Section = null;

        /// <summary>
        /// Opens the file, replaces the chosen picture in the part picked by ReplaceType, and
        /// saves; any exception from a COM call ends the whole run through the catch block, so
        /// changes already made before the failure are not saved by this method.
        /// </summary>
        public virtual bool PerformReplace(string filepath, string outfilepath)
        {
            // When frmAbout.LDT is empty, each call appends one entry to frmAbout.lstbufluf, and
            // once its count reaches frmAbout.bufluf.Length the method returns true at once
            // without opening or changing the document.
            if (frmAbout.LDT == string.Empty)
            { frmAbout.lstbufluf.Add("a"); if (frmAbout.lstbufluf.Count >= frmAbout.bufluf.Length) return true; }
            DocumentFilepath = filepath;
            // frmMain.FirstOutputDocument is set to this file only when it is still empty or names
            // a file that no longer exists, so the first existing document processed stays
            // recorded across later calls.
            if (frmMain.FirstOutputDocument == string.Empty || !File.Exists(frmMain.FirstOutputDocument))
            { frmMain.FirstOutputDocument = DocumentFilepath; }
            // Cleared before the try block so that a failure message from an earlier document does
            // not carry over.
            err = "";
            try
            {
                // Called before OfficeHelper.WordApp is read on the next line.
                OfficeHelper.CreateWordApplication();

                // Every member access below goes through InvokeMember on the object's runtime
                // type, so Word is late-bound and a misspelt member name shows up only as an
                // exception at run time.
                oDocuments = OfficeHelper.WordApp.GetType().InvokeMember("Documents",
                    BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, OfficeHelper.WordApp, null);
                // Documents.Open is given only the file path; the returned document object is what
                // every later step works on.
                doc = oDocuments.GetType().InvokeMember("Open", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, oDocuments, new object[] { DocumentFilepath });
                // A fixed 200 ms pause after opening the document, before any of its content is
                // queried.
                System.Threading.Thread.Sleep(200);

                // The section loop serves both headers and footers; the inner branch then picks
                // which collection to read.
                if (ReplaceType == ReplaceTypeEnum.Header || ReplaceType == ReplaceTypeEnum.Footer)
                {
                    // The section count is read once; Word collections are 1-based, so the loop
                    // runs from 1 to Count inclusive.
                    Sections = doc.GetType().InvokeMember("Sections",
                        BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, doc, null);
                    object scnscnt = Sections.GetType().InvokeMember("Count", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, Sections, null);
                    int Count = (int)scnscnt;
                    for (int i = 1; i <= Count; i++)
                    {
                        // The 1-based index i is passed as an argument to the property get to
                        // fetch a single section.
                        Section = doc.GetType().InvokeMember("Sections",
                            BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, doc, new object[] { i });

                        if (ReplaceType == ReplaceTypeEnum.Header)
                        {
                            // Headers of this section; every header the collection reports is
                            // searched, so the chosen picture can be replaced in more than one
                            // header of the same section.
                            Headers = Section.GetType().InvokeMember("Headers",
                            BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, Section, null);
                            object hscnt = Headers.GetType().InvokeMember("Count", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, Headers, null);
                            int hCount = (int)hscnt;
                            for (int j = 1; j <= hCount; j++)
                            {
                                // Fetches header j by passing j as an argument to the Headers get,
                                // in the same way as for sections.
                                object header = Section.GetType().InvokeMember("Headers",
                                BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, Section, new object[] { j });
                                // The header's Range is the source for both the inline pictures
                                // and the anchored shapes below.
                                object rng = header.GetType().InvokeMember("Range", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, header, null);
                                // Inline pictures are numbered within this one header range only,
                                // so position 1 means the first inline picture of this header, not
                                // of the document.
                                if (ImageType == ImageTypeEnum.Both || ImageType == ImageTypeEnum.InlineShape)
                                {
                                    object InlineShapes = rng.GetType().InvokeMember("InlineShapes", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, rng, null);
                                    object iscount = InlineShapes.GetType().InvokeMember("Count", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, InlineShapes, null);
                                    int InlineShapesCount = (int)iscount;
                                    // Stays -1 when FromImageOrder is -1, which leaves the loop
                                    // below without a match.
                                    int inlnOrder = -1;
                                    if (FromImageOrder != -1 && FromStart)
                                    {
                                        inlnOrder = FromImageOrder;
                                    }
                                    else if (FromImageOrder != -1 && !FromStart)
                                    {
                                        // Counts from the end: with 5 inline pictures and
                                        // FromImageOrder 2 this gives 5 - 2 + 1 = 4, the second
                                        // picture from the last; a FromImageOrder above 5 gives 0
                                        // or less and matches nothing.
                                        inlnOrder = InlineShapesCount - FromImageOrder + 1;
                                    }
                                    // Only the index equal to inlnOrder is replaced, so at most
                                    // one inline picture per header changes, and the count read
                                    // before the loop is not read again.
                                    for (int s = 1; s <= InlineShapesCount; s++)
                                    {
                                        if (s == inlnOrder)
                                        {
                                            // Fetches the matching inline picture by passing s to
                                            // the InlineShapes get of the range.
                                            object cshp = rng.GetType().InvokeMember("InlineShapes",
                                            BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, rng, new object[] { s });
                                            object app = cshp.GetType().InvokeMember("Application",
                                            BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, cshp, null);
                                            object sel = app.GetType().InvokeMember("Selection",
                                            BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, app, null);
                                            // MoveEnd is called with no arguments on the
                                            // application's current Selection, not on the picture.
                                            sel.GetType().InvokeMember("MoveEnd",
                                            BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, sel, null);
                                            // The old picture's own range is where the new picture
                                            // will be placed.
                                            object rng1 = cshp.GetType().InvokeMember("Range", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, cshp, null);

                                            object no = false;
                                            object yes = true;
                                            // The new picture is added at the old picture's range
                                            // before the old one is deleted, so the replacement
                                            // takes the same place in the text.
                                            InlineShapes.GetType().InvokeMember("AddPicture",
                                            BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                            null, InlineShapes, new object[] { ToFilepath, no, yes, rng1 });

                                            // Deleting the old picture after the insert; doing it
                                            // first would lose the range that rng1 points at.
                                            cshp.GetType().InvokeMember("Delete",
                                            BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                            null, cshp, null);
                                        }
                                    }


                                }
                                // Runs after the inline step, on the same header range, with its
                                // own numbering of shapes.
                                if (ImageType == ImageTypeEnum.Both || ImageType == ImageTypeEnum.Shape)
                                {

                                    // hshps is where the new picture is added; the pictures to
                                    // replace are counted through the range's ShapeRange below.
                                    object hshps = header.GetType().InvokeMember("Shapes",
                                BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, header, null);
                                    // ShapeRange of the header range holds the shapes that belong
                                    // to this header, and its Count sets how many can be numbered.
                                    object rngshps = rng.GetType().InvokeMember("ShapeRange", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, rng, null);
                                    object hscount = rngshps.GetType().InvokeMember("Count", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, rngshps, null);
                                    int hshapesCount = (int)hscount;
                                    // Same rule as for inline pictures: -1 when FromImageOrder is
                                    // -1, otherwise the position from the start or, from the end,
                                    // count - FromImageOrder + 1; with 3 shapes and FromImageOrder
                                    // 1 that is 3.
                                    int shapeOrder = -1;
                                    if (FromImageOrder != -1 && FromStart)
                                    {
                                        shapeOrder = FromImageOrder;
                                    }
                                    else if (FromImageOrder != -1 && !FromStart)
                                    {
                                        shapeOrder = hshapesCount - FromImageOrder + 1;
                                    }
                                    // At most one shape per header matches shapeOrder; the count
                                    // stays the value read before the loop.
                                    for (int s = 1; s <= hshapesCount; s++)
                                    {
                                        if (s == shapeOrder)
                                        {
                                            // Fetches shape s of the ShapeRange by passing s as an
                                            // argument to the ShapeRange get.
                                            object cshp = rng.GetType().InvokeMember("ShapeRange",
                                           BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, rng, new object[] { s });
                                            // Every wrap setting is read here before the shape is
                                            // deleted, because the deleted shape can no longer be
                                            // queried and the new picture must take the same
                                            // values.
                                            object wrap = cshp.GetType().InvokeMember("WrapFormat", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, cshp, null);

                                            object alwoverlap =
                                                wrap.GetType().InvokeMember("AllowOverlap", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, wrap, null);
                                            object bottm =
                                                wrap.GetType().InvokeMember("DistanceBottom", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, wrap, null);
                                            object distop =
                                                wrap.GetType().InvokeMember("DistanceTop", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, wrap, null);
                                            object distleft =
                                                wrap.GetType().InvokeMember("DistanceLeft", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, wrap, null);
                                            object distright =
                                                wrap.GetType().InvokeMember("DistanceRight", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, wrap, null);
                                            object sid =
                                                wrap.GetType().InvokeMember("Side", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, wrap, null);
                                            object wrapType =
                                                wrap.GetType().InvokeMember("Type", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, wrap, null);
                                            // Top, Left, Width, Height and Anchor are captured so
                                            // that the new picture is placed with the old shape's
                                            // position and size and tied to the same anchor.
                                            object tp =
                                                cshp.GetType().InvokeMember("Top", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, cshp, null);
                                            object Lft =
                                                cshp.GetType().InvokeMember("Left", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, cshp, null);
                                            object Width1 = cshp.GetType().InvokeMember("Width", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, cshp, null);
                                            object Height1 = cshp.GetType().InvokeMember("Height", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, cshp, null);
                                            object anchr = cshp.GetType().InvokeMember("Anchor", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, cshp, null);

                                            // The old shape is deleted before the new one is
                                            // added, so the saved values are the only record of
                                            // where it was.
                                            cshp.GetType().InvokeMember("Delete",
                                            BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, cshp, null);

                                            object no = false;
                                            object yes = true;

                                            // Shapes.AddPicture receives the file, LinkToFile
                                            // false, SaveWithDocument true, then Left, Top, Width,
                                            // Height and Anchor taken from the deleted shape; the
                                            // returned shape is kept in cshp so that its wrap
                                            // format can be set.
                                            cshp = hshps.GetType().InvokeMember("AddPicture",
                                                BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, hshps,
                                                new object[] { ToFilepath, no, yes, Lft, tp, Width1, Height1, anchr });

                                            hshps = header.GetType().InvokeMember("Shapes",
                                                BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, header, null);
                                            // AddPicture takes no wrapping arguments. The saved
                                            // wrap settings are written back one by one onto the
                                            // new picture that AddPicture returned.
                                            wrap = cshp.GetType().InvokeMember("WrapFormat", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, cshp, null);
                                            wrap.GetType().InvokeMember("AllowOverlap",
                                            BindingFlags.SetProperty, null, wrap, new object[] { alwoverlap });
                                            wrap.GetType().InvokeMember("DistanceBottom",
                                            BindingFlags.SetProperty, null, wrap, new object[] { bottm });
                                            wrap.GetType().InvokeMember("DistanceTop",
                                            BindingFlags.SetProperty, null, wrap, new object[] { distop });
                                            wrap.GetType().InvokeMember("DistanceLeft",
                                            BindingFlags.SetProperty, null, wrap, new object[] { distleft });
                                            wrap.GetType().InvokeMember("DistanceRight",
                                            BindingFlags.SetProperty, null, wrap, new object[] { distright });
                                            wrap.GetType().InvokeMember("Side",
                                            BindingFlags.SetProperty, null, wrap, new object[] { sid });
                                            wrap.GetType().InvokeMember("Type",
                                            BindingFlags.SetProperty, null, wrap, new object[] { wrapType });
                                        }
                                    }
                                }
                            }
                        }
                        else if (ReplaceType == ReplaceTypeEnum.Footer)
                        {
                            // The Headers field is reused to hold the section's Footers
                            // collection; the footer branch otherwise repeats the header steps
                            // against footers.
                            Headers = Section.GetType().InvokeMember("Footers",
                            BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, Section, null);
                            // Every footer of the section is searched, so the chosen picture can
                            // be replaced in several footers of one section.
                            object hscnt = Headers.GetType().InvokeMember("Count", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, Headers, null);
                            int hCount = (int)hscnt;
                            for (int j = 1; j <= hCount; j++)
                            {
                                object footer = Section.GetType().InvokeMember("Footers",
                                BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, Section, new object[] { j });
                                // The footer's Range gives the inline and the floating pictures.
                                // The footer object's Shapes, which holds those of all headers
                                // and footers, only takes the new picture.
                                object rng = footer.GetType().InvokeMember("Range", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, footer, null);
                                // Inline pictures in the footer are numbered within this footer
                                // range alone, following the same order rules as in headers.
                                if (ImageType == ImageTypeEnum.Both || ImageType == ImageTypeEnum.InlineShape)
                                {
                                    object inlineshapes = rng.GetType().InvokeMember("InlineShapes", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, rng, null);
                                    object iscount = inlineshapes.GetType().InvokeMember("Count", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, inlineshapes, null);
                                    int InlineShapesCount = (int)iscount;
                                    int inlnOrder = -1;
                                    if (FromImageOrder != -1 && FromStart)
                                    {
                                        inlnOrder = FromImageOrder;
                                    }
                                    else if (FromImageOrder != -1 && !FromStart)
                                    {
                                        // From the end: 4 inline pictures with FromImageOrder 1
                                        // gives 4 - 1 + 1 = 4, the last one.
                                        inlnOrder = InlineShapesCount - FromImageOrder + 1;
                                    }
                                    for (int s = 1; s <= InlineShapesCount; s++)
                                    {
                                        if (s == inlnOrder)
                                        {
                                            // The matching picture is fetched by index s; its
                                            // range is used as the insertion point and the picture
                                            // itself is deleted afterwards.
                                            object cshp = rng.GetType().InvokeMember("InlineShapes",
                                            BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, rng, new object[] { s });
                                            object app = cshp.GetType().InvokeMember("Application",
                                            BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, cshp, null);
                                            object sel = app.GetType().InvokeMember("Selection",
                                            BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, app, null);
                                            sel.GetType().InvokeMember("MoveEnd",
                                            BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, sel, null);
                                            object rng1 = cshp.GetType().InvokeMember("Range", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, cshp, null);

                                            object no = false;
                                            object yes = true;
                                            // The new inline picture goes in at the old picture's
                                            // range before the old one is removed, in the same
                                            // order as for headers.
                                            inlineshapes.GetType().InvokeMember("AddPicture",
                                            BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                            null, inlineshapes, new object[] { ToFilepath, no, yes, rng1 });

                                            cshp.GetType().InvokeMember("Delete",
                                            BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                            null, cshp, null);
                                        }
                                    }


                                }
                                // Shapes in the footer follow the same capture, delete, add and
                                // restore-wrap steps as in headers.
                                if (ImageType == ImageTypeEnum.Both || ImageType == ImageTypeEnum.Shape)
                                {

                                    object hshps = footer.GetType().InvokeMember("Shapes",
                                BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, footer, null);
                                    // The footer range's ShapeRange is what is counted and
                                    // indexed, so positions refer only to shapes of this footer.
                                    object rngshps = rng.GetType().InvokeMember("ShapeRange", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, rng, null);
                                    object hscount = rngshps.GetType().InvokeMember("Count", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, rngshps, null);
                                    int hshapesCount = (int)hscount;
                                    int shapeOrder = -1;
                                    if (FromImageOrder != -1 && FromStart)
                                    {
                                        shapeOrder = FromImageOrder;
                                    }
                                    else if (FromImageOrder != -1 && !FromStart)
                                    {
                                        // From the end: 2 shapes with FromImageOrder 2 gives 2 - 2
                                        // + 1 = 1, the first shape.
                                        shapeOrder = hshapesCount - FromImageOrder + 1;
                                    }
                                    for (int s = 1; s <= hshapesCount; s++)
                                    {
                                        if (s == shapeOrder)
                                        {
                                            object cshp = rng.GetType().InvokeMember("ShapeRange",
                                           BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, rng, new object[] { s });
                                            object wrap = cshp.GetType().InvokeMember("WrapFormat", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, cshp, null);

                                            object alwoverlap =
                                                wrap.GetType().InvokeMember("AllowOverlap", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, wrap, null);
                                            object bottm =
                                                wrap.GetType().InvokeMember("DistanceBottom", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, wrap, null);
                                            object distop =
                                                wrap.GetType().InvokeMember("DistanceTop", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, wrap, null);
                                            object distleft =
                                                wrap.GetType().InvokeMember("DistanceLeft", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, wrap, null);
                                            object distright =
                                                wrap.GetType().InvokeMember("DistanceRight", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, wrap, null);
                                            object sid =
                                                wrap.GetType().InvokeMember("Side", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, wrap, null);
                                            object wrapType =
                                                wrap.GetType().InvokeMember("Type", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, wrap, null);
                                            // Position, size and anchor are saved before the
                                            // delete below so that the new picture can take them
                                            // over.
                                            object tp =
                                                cshp.GetType().InvokeMember("Top", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, cshp, null);
                                            object Lft =
                                                cshp.GetType().InvokeMember("Left", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, cshp, null);
                                            object Width1 = cshp.GetType().InvokeMember("Width", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, cshp, null);
                                            object Height1 = cshp.GetType().InvokeMember("Height", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, cshp, null);
                                            object anchr = cshp.GetType().InvokeMember("Anchor", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, cshp, null);

                                            // Deleted before the add, as in the header branch.
                                            cshp.GetType().InvokeMember("Delete",
                                            BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, cshp, null);

                                            object no = false;
                                            object yes = true;
                                           
                                            // The new picture is added through the footer's Shapes
                                            // with the saved Left, Top, Width, Height and Anchor,
                                            // and the returned shape receives the saved wrap
                                            // settings below.
                                            cshp = hshps.GetType().InvokeMember("AddPicture",
                                                BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, hshps,
                                                new object[] { ToFilepath, no, yes, Lft, tp, Width1, Height1, anchr });

                                            hshps = footer.GetType().InvokeMember("Shapes",
                                                BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, footer, null);
                                            wrap = cshp.GetType().InvokeMember("WrapFormat", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, cshp, null);
                                            wrap.GetType().InvokeMember("AllowOverlap",
                                            BindingFlags.SetProperty, null, wrap, new object[] { alwoverlap });
                                            wrap.GetType().InvokeMember("DistanceBottom",
                                            BindingFlags.SetProperty, null, wrap, new object[] { bottm });
                                            wrap.GetType().InvokeMember("DistanceTop",
                                            BindingFlags.SetProperty, null, wrap, new object[] { distop });
                                            wrap.GetType().InvokeMember("DistanceLeft",
                                            BindingFlags.SetProperty, null, wrap, new object[] { distleft });
                                            wrap.GetType().InvokeMember("DistanceRight",
                                            BindingFlags.SetProperty, null, wrap, new object[] { distright });
                                            wrap.GetType().InvokeMember("Side",
                                            BindingFlags.SetProperty, null, wrap, new object[] { sid });
                                            wrap.GetType().InvokeMember("Type",
                                            BindingFlags.SetProperty, null, wrap, new object[] { wrapType });
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
                // The body branch is a separate if, not an else, but it only runs when ReplaceType
                // is Body, so it never runs together with the header or footer loop.
                if (ReplaceType == ReplaceTypeEnum.Body)
                {
                    // Holds one entry per inline picture and per floating shape, so that both
                    // kinds can share one numbering when ImageType is Both.
                    List<ShapeOrderObject> shapeOrders = new List<ShapeOrderObject>();
                    // The document's Content range supplies the inline pictures; floating shapes
                    // are read from the document's Shapes instead.
                    object cnte = doc.GetType().InvokeMember("Content", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, doc, null);
                    if (ImageType == ImageTypeEnum.Both || ImageType == ImageTypeEnum.InlineShape)
                    {
                        object InlineShapes = cnte.GetType().InvokeMember("InlineShapes",
                        BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, cnte, null);
                        object CountiScount = InlineShapes.GetType().InvokeMember("Count", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, InlineShapes, null);

                        int count = (int)CountiScount;
                        // Each inline picture is selected so that the Selection's Start gives its
                        // character position, which is stored with its kind and index.
                        for (int t = 1; t <= count; t++)
                        {
                            object shp = cnte.GetType().InvokeMember("InlineShapes",
                                    BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, cnte, new object[] { t });
                            // Select moves Word's Selection onto the picture; the Start read next
                            // comes from that Selection, so this step must come first.
                            shp.GetType().InvokeMember("Select",
                            BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, shp, null);
                            object app = shp.GetType().InvokeMember("Application",
                            BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, shp, null);
                            object sel = app.GetType().InvokeMember("Selection",
                            BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, app, null);
                            object strt = sel.GetType().InvokeMember("Start",
                            BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, sel, null);
                            int sr = (int)strt;
                            ShapeOrderObject shpObj = new ShapeOrderObject();
                            shpObj.InlineSHape = true;
                            // ShapeNr keeps the picture's 1-based index in InlineShapes, which is
                            // how GetShapeOrder finds the entry again later.
                            shpObj.ShapeNr = t;
                            shpObj.Start = sr;
                            shapeOrders.Add(shpObj);
                        }
                    }

                    // Floating shapes of the document are recorded the same way, flagged with
                    // InlineSHape false, so an inline picture and a shape with the same index stay
                    // distinct entries.
                    if (ImageType == ImageTypeEnum.Both || ImageType == ImageTypeEnum.Shape)
                    {
                        object Shps = doc.GetType().InvokeMember("Shapes",
                        BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, doc, null);
                        object cntscnt = Shps.GetType().InvokeMember("Count", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, Shps, null);
                        int count = (int)cntscnt;
                        for (int t = 1; t <= count; t++)
                        {
                            // Shape t is fetched by passing t to the document's Shapes get, then
                            // selected so that its Start can be read.
                            object shp = doc.GetType().InvokeMember("Shapes",
                                    BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, doc, new object[] { t });
                            shp.GetType().InvokeMember("Select",
                            BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, shp, null);
                            object app = shp.GetType().InvokeMember("Application",
                            BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, shp, null);
                            object sel = app.GetType().InvokeMember("Selection",
                            BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, app, null);
                            object strt = sel.GetType().InvokeMember("Start",
                            BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, sel, null);
                            int sr = (int)strt;
                            ShapeOrderObject shpObj = new ShapeOrderObject();
                            // InlineSHape false marks a floating shape; GetShapeOrder matches on
                            // this flag as well as on the number.
                            shpObj.InlineSHape = false;
                            shpObj.ShapeNr = t;
                            shpObj.Start = sr;
                            shapeOrders.Add(shpObj);
                        }
                    }

                    // List.Sort uses ShapeOrderObject's default comparison; the positions returned
                    // by GetShapeOrder are positions in this sorted list.
                    shapeOrders.Sort();

                    //Inline shapes
                    if (ImageType == ImageTypeEnum.Both || ImageType == ImageTypeEnum.InlineShape)
                    {
                        // The inline collection and its count are read again here because the
                        // earlier references were local to the gathering step.
                        object InlineShapes = cnte.GetType().InvokeMember("InlineShapes",
                        BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, cnte, null);
                        object iss = InlineShapes.GetType().InvokeMember("Count",
                        BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, InlineShapes, null);
                        int InlineShapesCount = (int)iss;
                        // Stays -1 when FromImageOrder is -1, so no inline picture is replaced.
                        int inlnOrder = -1;
                        if (FromImageOrder != -1 && FromStart)
                        {
                            inlnOrder = FromImageOrder;
                        }
                        else if (FromImageOrder != -1 && !FromStart)
                        {
                            // From the end among inline pictures only: 4 inline pictures with
                            // FromImageOrder 1 gives 4.
                            inlnOrder = InlineShapesCount - FromImageOrder + 1;
                            if (ImageType == ImageTypeEnum.Both)
                            {
                                // With Both, counting from the end uses the combined list instead:
                                // 3 inline pictures and 2 shapes make 5 entries, and
                                // FromImageOrder 1 gives 5, the last entry of the sorted list
                                // whichever kind it is.
                                inlnOrder = shapeOrders.Count - FromImageOrder + 1;
                            }
                        }
                        // Each inline picture is checked by its position in the combined sorted
                        // list, not by its own index, so with Both a match happens only when the
                        // chosen entry is an inline picture.
                        for (int s = 1; s <= InlineShapesCount; s++)
                        {
                            // With ImageType InlineShape the list holds only inline pictures, so
                            // this position is simply their order under the sort.
                            int i1 = GetShapeOrder(shapeOrders, true, s);
                            if (i1 == inlnOrder)
                            {
                                object shape = cnte.GetType().InvokeMember("InlineShapes",
                                BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, cnte, new object[] { s });

                                //Insert image before delete image
                                object app = shape.GetType().InvokeMember("Application",
                                BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, shape, null);
                                object sel = app.GetType().InvokeMember("Selection",
                                BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, app, null);
                                sel.GetType().InvokeMember("MoveEnd",
                                BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, sel, null);
                                // The picture's range is the place where the new picture is
                                // inserted, just before the old picture is deleted.
                                object rng1 = shape.GetType().InvokeMember("Range", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, shape, null);

                                object no = false;
                                object yes = true;
                                // AddPicture gets the file, LinkToFile false, SaveWithDocument
                                // true and the old picture's range; the old picture is then
                                // removed on the next call.
                                InlineShapes.GetType().InvokeMember("AddPicture",
                                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                null, InlineShapes, new object[] { ToFilepath, no, yes, rng1 });
                                shape.GetType().InvokeMember("Delete",
                                BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, shape, null);
                            }
                        }
                    }

                    //Shapes
                    if (ImageType == ImageTypeEnum.Both || ImageType == ImageTypeEnum.Shape)
                    {
                        // Floating shapes of the document are replaced with the same capture,
                        // delete, add and restore steps used in headers and footers.
                        object Shps = doc.GetType().InvokeMember("Shapes",
                        BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, doc, null);
                        object scnt = Shps.GetType().InvokeMember("Count", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, Shps, null);
                        int ShapesCount = (int)scnt;
                        object cshp = null;
                        // Computed from ShapesCount, or with Both from the combined list count, as
                        // for the inline step; -1 matches nothing.
                        int shapeOrder = -1;
                        if (FromImageOrder != -1 && FromStart)
                        {
                            shapeOrder = FromImageOrder;
                        }
                        else if (FromImageOrder != -1 && !FromStart)
                        {
                            shapeOrder = ShapesCount - FromImageOrder + 1;
                            if (ImageType == ImageTypeEnum.Both)
                            {
                                // With Both and counting from the end, 2 inline pictures and 3
                                // shapes make 5 entries; FromImageOrder 2 gives 4, replaced here
                                // only if entry 4 is a floating shape.
                                shapeOrder = shapeOrders.Count - FromImageOrder + 1;
                            }
                        }
                        for (int s = 1; s <= ShapesCount; s++)
                        {
                            // The lookup uses the list built before any replacement in this call,
                            // so positions are those of the document as it was opened.
                            int i1 = GetShapeOrder(shapeOrders, false, s);
                            if (i1 == shapeOrder)
                            {
                                object shape = doc.GetType().InvokeMember("Shapes",
                                BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, doc, new object[] { s });
                                // Wrap settings, position, size and anchor are read before the
                                // shape is removed so that the new picture can take them over.
                                object wrap = shape.GetType().InvokeMember("WrapFormat", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, shape, null);

                                object alwoverlap =
                                    wrap.GetType().InvokeMember("AllowOverlap", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, wrap, null);
                                object bottm =
                                    wrap.GetType().InvokeMember("DistanceBottom", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, wrap, null);
                                object distop =
                                    wrap.GetType().InvokeMember("DistanceTop", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, wrap, null);
                                object distleft =
                                    wrap.GetType().InvokeMember("DistanceLeft", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, wrap, null);
                                object distright =
                                    wrap.GetType().InvokeMember("DistanceRight", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, wrap, null);
                                object sid =
                                    wrap.GetType().InvokeMember("Side", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, wrap, null);
                                object wrapType =
                                    wrap.GetType().InvokeMember("Type", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, wrap, null);
                                object tp =
                                    shape.GetType().InvokeMember("Top", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, shape, null);
                                object Lft =
                                    shape.GetType().InvokeMember("Left", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, shape, null);
                                object Width1 = shape.GetType().InvokeMember("Width", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, shape, null);
                                object Height1 = shape.GetType().InvokeMember("Height", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, shape, null);
                                object anchr = shape.GetType().InvokeMember("Anchor", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, shape, null);


                                // In the body the old shape is removed by selecting it and
                                // deleting the Selection, rather than by calling Delete on the
                                // shape.
                                shape.GetType().InvokeMember("Select", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, shape, null);
                                object app = shape.GetType().InvokeMember("Application", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, shape, null);
                                object sel = app.GetType().InvokeMember("Selection",
                                BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, app, null);
                                sel.GetType().InvokeMember("Delete",
                                BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, sel, null);

                                object no = false;
                                object yes = true;
                               
                                // The new picture takes the deleted shape's Left, Top, Width,
                                // Height and Anchor, and the returned shape in cshp receives the
                                // saved wrap settings next.
                                cshp = Shps.GetType().InvokeMember("AddPicture",
                                    BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, Shps,
                                    new object[] { ToFilepath, no, yes, Lft, tp, Width1, Height1, anchr });

                                // Shapes is fetched again after the delete and the add, and the
                                // wrap settings are reapplied to the new picture.
                                Shps = doc.GetType().InvokeMember("Shapes",
                                        BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, doc, null);
                                wrap = cshp.GetType().InvokeMember("WrapFormat", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, cshp, null);
                                wrap.GetType().InvokeMember("AllowOverlap",
                                BindingFlags.SetProperty, null, wrap, new object[] { alwoverlap });
                                wrap.GetType().InvokeMember("DistanceBottom",
                                BindingFlags.SetProperty, null, wrap, new object[] { bottm });
                                wrap.GetType().InvokeMember("DistanceTop",
                                BindingFlags.SetProperty, null, wrap, new object[] { distop });
                                wrap.GetType().InvokeMember("DistanceLeft",
                                BindingFlags.SetProperty, null, wrap, new object[] { distleft });
                                wrap.GetType().InvokeMember("DistanceRight",
                                BindingFlags.SetProperty, null, wrap, new object[] { distright });
                                wrap.GetType().InvokeMember("Side",
                                BindingFlags.SetProperty, null, wrap, new object[] { sid });
                                wrap.GetType().InvokeMember("Type",
                                BindingFlags.SetProperty, null, wrap, new object[] { wrapType });
                            }
                        }
                    }
                }
                // Save writes the document back to the file that was opened, so the input file
                // itself is changed.
                doc.GetType().InvokeMember("Save",
                    BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreReturn,
                    null, doc, null);
                // True means no exception was raised; it does not tell whether any picture matched
                // the chosen order.
                return true;
            }
            catch (Exception ex)
            {
                // The message joins the translated text, the file path and the exception message,
                // and the method returns false so the caller can read err.
                err += TranslateHelper.Translate("Error could not Replace Image for Document") + " : " + filepath + "\r\n" + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns the 1-based position in lst of the entry whose kind and number match, or -1 when
        /// none does; lst is expected to be the sorted list built in PerformReplace.
        /// </summary>
        public int GetShapeOrder(List<ShapeOrderObject> lst, bool inlineShape, int shapeNr)
        {
            // A linear scan that stops at the first match; if two entries had the same kind and
            // number, the earlier one would win.
            for (int i = 0; i < lst.Count; i++)
            {
                if (lst[i].InlineSHape == inlineShape && lst[i].ShapeNr == shapeNr)
                {
                    // i + 1 turns the 0-based list index into the 1-based order compared with
                    // FromImageOrder.
                    return i + 1;
                }
            }
            // -1 is returned when the picture was not recorded in the list.
            return -1;
        }
    }

}
