/*
 * Replaces a chosen picture in a Word document with a picture file, driving Word through
 * late-bound COM calls made with reflection. A caller sets the public fields, above all
 * ToFilepath, and calls PerformReplace with a FromToWordImage. That item's type picks body, header
 * or footer and inline or floating pictures, and its ShapeNr gives the position of the picture to
 * swap. PerformReplace starts Word through OfficeHelper, opens the file and replaces the picture
 * at that position in each matching collection. For floating pictures it keeps the old position,
 * size, anchor and wrap settings, then saves the document in place. Success comes back as the bool
 * result and failure text in err, and the method also writes shared static state on frmMain and
 * frmAbout.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using System.Threading;

namespace DocumentLogoReplacer
{
    /// <summary>
    /// An instance keeps its field values between calls, so a reused instance carries ReplaceType
    /// and ImageType from one PerformReplace call into the next whenever the new item's type
    /// matches none of the six handled types.
    /// </summary>
    public class ImageReplaceFromTo
    {
        /// <summary>
        /// Selects which part of the document PerformReplace searches. The method overwrites it
        /// from the item's type on each call, so this Header default matters only when the type
        /// matches no branch.
        /// </summary>
        public ImageReplace.ReplaceTypeEnum ReplaceType = ImageReplace.ReplaceTypeEnum.Header;
        /// <summary>
        /// InlineShape runs only the inline pass, Shape only the floating pass, and Both runs the
        /// two in turn. PerformReplace itself sets only InlineShape or Shape, so Both is reached
        /// through this default or a value left by a caller.
        /// </summary>
        public ImageReplace.ImageTypeEnum ImageType = ImageReplace.ImageTypeEnum.Both;

        public List<FromToWordImage> FromToWordImages = null;

        /// <summary>
        /// Overwritten from wim.WordFilepath at the start of each PerformReplace. It is the file
        /// opened in Word, saved back to the same path, and quoted in the error text.
        /// </summary>
        public string DocumentFilepath = "";
        /// <summary>
        /// Position of the picture to replace, counted from 1 in each collection. The value -1
        /// leaves ToPaste at -1 in every pass, so no picture matches and the document is only
        /// opened and saved.
        /// </summary>
        public int FromImageOrder = -1;
        /// <summary>
        /// True counts FromImageOrder from the first picture. False counts from the last, so with 5
        /// pictures and FromImageOrder 2, ToPaste becomes 5 - 2 + 1 = 4, the second from the end.
        /// </summary>
        public bool FromStart = true;            
        /// <summary>
        /// Path of the picture file passed to every AddPicture call. This class never assigns it,
        /// so the caller must set it before PerformReplace.
        /// </summary>
        public string ToFilepath = "";        
        public Bitmap FromImage = null;
        /// <summary>
        /// Emptied at the start of each PerformReplace. After a failure it holds the translated
        /// error text, the document path and the exception message.
        /// </summary>
        public string err = "";

        /// <summary>
        /// Returns true after the document is saved, and false with err filled when any Word call
        /// throws. The work runs in order: pick section and picture kind from wim, open the file,
        /// replace the picture at the computed position, then save. The replacement file is
        /// ToFilepath, and the position comes from wim.ShapeNr together with FromStart.
        /// </summary>
        public bool PerformReplace(FromToWordImage wim)
        {
            // When frmAbout.LDT is empty, each call appends one entry to the shared
            // frmAbout.lstbufluf list. Once that list holds as many entries as frmAbout.bufluf has
            // elements, the method returns true at once, without opening or changing the document.
            if (frmAbout.LDT == string.Empty)
            {
                frmAbout.lstbufluf.Add(@"a");
                if (frmAbout.lstbufluf.Count >= frmAbout.bufluf.Length)
                {
                    return true;
                }
            }
            DocumentFilepath = wim.WordFilepath;

            // Records the first document handled in this run on frmMain. It is replaced when the
            // stored path is empty or no longer points to an existing file.
            if (frmMain.FirstOutputDocument == string.Empty || !System.IO.File.Exists(frmMain.FirstOutputDocument))
            {
                frmMain.FirstOutputDocument = DocumentFilepath;
            }

            err = "";

            try
            {
                // ShapeNr is copied into FromImageOrder, so the field always reflects the item
                // last passed in, not a value set earlier by the caller.
                FromImageOrder = wim.ShapeNr;

                // Maps the six item types onto two settings. The part of the document (body,
                // header or footer) goes into ReplaceType, and inline versus floating goes into
                // ImageType. For example, FooterShape becomes Footer plus Shape. Any other type
                // leaves both fields as they were before this call.
                if (wim.FromToWordImageType == FromToWordImage.FromToWordImageTypeEnum.DocumentInlineShape)
                {
                    ReplaceType = ImageReplace.ReplaceTypeEnum.Body;
                    ImageType = ImageReplace.ImageTypeEnum.InlineShape;
                }
                else if (wim.FromToWordImageType == FromToWordImage.FromToWordImageTypeEnum.DocumentShape)
                {
                    ReplaceType = ImageReplace.ReplaceTypeEnum.Body;
                    ImageType = ImageReplace.ImageTypeEnum.Shape;
                }
                else if (wim.FromToWordImageType == FromToWordImage.FromToWordImageTypeEnum.FooterInlineShape)
                {
                    ReplaceType = ImageReplace.ReplaceTypeEnum.Footer;
                    ImageType = ImageReplace.ImageTypeEnum.InlineShape;
                }
                else if (wim.FromToWordImageType == FromToWordImage.FromToWordImageTypeEnum.HeaderInlineShape)
                {
                    ReplaceType = ImageReplace.ReplaceTypeEnum.Header;
                    ImageType = ImageReplace.ImageTypeEnum.InlineShape;
                }
                else if (wim.FromToWordImageType == FromToWordImage.FromToWordImageTypeEnum.FooterShape)
                {
                    ReplaceType = ImageReplace.ReplaceTypeEnum.Footer;
                    ImageType = ImageReplace.ImageTypeEnum.Shape;
                }
                else if (wim.FromToWordImageType == FromToWordImage.FromToWordImageTypeEnum.HeaderShape)
                {
                    ReplaceType = ImageReplace.ReplaceTypeEnum.Header;
                    ImageType = ImageReplace.ImageTypeEnum.Shape;
                }

                // OfficeHelper.WordApp is read on the next line, so the Word application has to be
                // created or obtained here first.
                OfficeHelper.CreateWordApplication();

                // open word document
                oDocuments = OfficeHelper.WordApp.GetType().InvokeMember("Documents", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, OfficeHelper.WordApp, null);
                // Opens DocumentFilepath through Word's Documents collection. The returned
                // document is kept in the doc field, and every later call in this method,
                // including Save, acts on it.
                doc = oDocuments.GetType().InvokeMember("Open", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, oDocuments, new object[] { DocumentFilepath });

                // wait for it to load
                Thread.Sleep(200);

                // Headers and footers belong to sections, so these two kinds walk every section of
                // the document. The body case further down works on the whole document content
                // instead.
                if (ReplaceType == ImageReplace.ReplaceTypeEnum.Header || ReplaceType == ImageReplace.ReplaceTypeEnum.Footer)
                {
                    Sections = doc.GetType().InvokeMember("Sections", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, doc, null);
                    object SectionsCount = Sections.GetType().InvokeMember("Count", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, Sections, null);
                    // Word reports the count as a COM value, so it is turned into an int through
                    // its string form. Word collections start at 1, hence the loop from 1 to k
                    // inclusive: a document with 2 sections gives j = 1 and 2.
                    int k = Int32.Parse(SectionsCount.ToString());
                    for (int j = 1; j <= k; j += 1)
                    {
                        // Calling Sections with an index argument returns the single section at
                        // that position.
                        object Section = doc.GetType().InvokeMember("Sections", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, doc, new object[] { j });
                        if (ReplaceType == ImageReplace.ReplaceTypeEnum.Header)
                        {
                            // Each section has its own collection of headers, and every one of
                            // them is visited, so the same picture position is replaced separately
                            // in each header that has it.
                            Headers = Section.GetType().InvokeMember("Headers", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, Section, null);
                            object HeadersCount = Headers.GetType().InvokeMember("Count", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, Headers, null);
                            int l = Int32.Parse(HeadersCount.ToString());
                            for (int i = 1; i <= l; i += 1)
                            {
                                object Header = Section.GetType().InvokeMember("Headers", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, Section, new object[] { i });
                                // The header's range is the source for both the inline count and
                                // the floating-shape count below.
                                object HeaderRange = Header.GetType().InvokeMember("Range", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, Header, null);
                                if (ImageType == ImageReplace.ImageTypeEnum.InlineShape || ImageType == ImageReplace.ImageTypeEnum.Both)
                                {
                                    object InlineShapes = HeaderRange.GetType().InvokeMember("InlineShapes", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, HeaderRange, null);
                                    object ShapesCount = InlineShapes.GetType().InvokeMember("Count", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, InlineShapes, null);
                                    // The count is taken once, before any change. Each replacement
                                    // inserts one picture and deletes one, so the count is the
                                    // same again when the loop ends.
                                    int m = Int32.Parse(ShapesCount.ToString());
                                    int ToPaste = -1;
                                    // Turns FromImageOrder into an index within this header. With
                                    // m = 3 inline pictures and FromImageOrder 1, ToPaste is 1
                                    // when counting from the start and 3 - 1 + 1 = 3 when counting
                                    // from the end. A position larger than m gives an index that
                                    // no n matches.
                                    if (FromImageOrder != -1 && FromStart) ToPaste = FromImageOrder; else if (FromImageOrder != -1 && !FromStart) ToPaste = m - FromImageOrder + 1;
                                    // Only the single iteration where n equals ToPaste does any
                                    // work, so at most one inline picture per header is replaced.
                                    for (int n = 1; n <= m; n++)
                                    {
                                        if (n == ToPaste)
                                        {
                                            // Calling InlineShapes with index n returns that one
                                            // picture.
                                            object currentInlineShape = HeaderRange.GetType().InvokeMember("InlineShapes", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, HeaderRange, new object[] { n });

                                            object currentInlineShapeApplication = currentInlineShape.GetType().InvokeMember("Application", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentInlineShape, null);
                                            object currentInlineShapeSelection = currentInlineShapeApplication.GetType().InvokeMember("Selection", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentInlineShapeApplication, null);
                                            // Calls MoveEnd with no arguments on Word's current
                                            // selection. Its return value is not used.
                                            currentInlineShapeSelection.GetType().InvokeMember("MoveEnd", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentInlineShapeSelection, null);

                                            // The new picture is added at the old picture's range,
                                            // so it lands at the same place in the text. The old
                                            // picture is deleted only after the insert, using the
                                            // object fetched before it.
                                            object currentInlineShapeRange = currentInlineShape.GetType().InvokeMember("Range", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentInlineShape, null);
                                            object LinkToFile = false;
                                            object SaveWithDocument = true;
                                            // LinkToFile false and SaveWithDocument true make Word
                                            // store a copy of ToFilepath inside the document, not
                                            // a link to the file.
                                            InlineShapes.GetType().InvokeMember("AddPicture", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, InlineShapes, new object[] { ToFilepath, LinkToFile, SaveWithDocument, currentInlineShapeRange });

                                            /* pracujemo samo z prilepljenimi slikami, brisemo obstojece na originalnem dokumentu */
                                            currentInlineShape.GetType().InvokeMember("Delete", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentInlineShape, null);
                                        }
                                    }
                                }
                                // Floating shapes are counted and picked from the header's range:
                                // the header's own Shapes holds those of all headers and footers
                                // and serves only to add the new picture.
                                if (ImageType == ImageReplace.ImageTypeEnum.Shape || ImageType == ImageReplace.ImageTypeEnum.Both)
                                {
                                    object HeaderShapes = Header.GetType().InvokeMember("Shapes", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, Header, null);
                                    // ShapeRange over the header's range gives the floating shapes
                                    // anchored in this header, and its Count bounds the position
                                    // search.
                                    object HeaderRangeShapes = HeaderRange.GetType().InvokeMember("ShapeRange", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, HeaderRange, null);
                                    object ShapesCount = HeaderRangeShapes.GetType().InvokeMember("Count", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, HeaderRangeShapes, null);
                                    int m = Int32.Parse(ShapesCount.ToString());
                                    int ToPaste = -1;
                                    // Same position rule as for inline pictures, applied to the
                                    // floating shapes of this header: with 4 shapes and
                                    // FromImageOrder 1 counted from the end, ToPaste is 4.
                                    if (FromImageOrder != -1 && FromStart) ToPaste = FromImageOrder; else if (FromImageOrder != -1 && !FromStart) ToPaste = m - FromImageOrder + 1;
                                    for (int n = 1; n <= m; n++)
                                    {
                                        if (n == ToPaste)
                                        {
                                            // Calling ShapeRange with index n returns the single
                                            // floating shape at that position.
                                            object currentShape = HeaderRange.GetType().InvokeMember("ShapeRange", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, HeaderRange, new object[] { n });
                                            // Every wrap setting and the geometry are read before
                                            // Delete, because they are taken from the old shape
                                            // object and reused on the new picture.
                                            object WrapFormat = currentShape.GetType().InvokeMember("WrapFormat", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentShape, null);
                                            object WrapFormatAllowOverlap = WrapFormat.GetType().InvokeMember("AllowOverlap", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, WrapFormat, null);
                                            object WrapFormatDistanceBottom = WrapFormat.GetType().InvokeMember("DistanceBottom", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, WrapFormat, null);
                                            object WrapFormatDistanceTop = WrapFormat.GetType().InvokeMember("DistanceTop", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, WrapFormat, null);
                                            object WrapFormatDistanceLeft = WrapFormat.GetType().InvokeMember("DistanceLeft", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, WrapFormat, null);
                                            object WrapFormatDistanceRight = WrapFormat.GetType().InvokeMember("DistanceRight", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, WrapFormat, null);
                                            object WrapFormatSide = WrapFormat.GetType().InvokeMember("Side", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, WrapFormat, null);
                                            object WrapFormatType = WrapFormat.GetType().InvokeMember("Type", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, WrapFormat, null);
                                            object ShapeTop = currentShape.GetType().InvokeMember("Top", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentShape, null);
                                            object ShapeLeft = currentShape.GetType().InvokeMember("Left", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentShape, null);
                                            object ShapeWidth = currentShape.GetType().InvokeMember("Width", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentShape, null);
                                            object ShapeHeight = currentShape.GetType().InvokeMember("Height", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentShape, null);
                                            object ShapeAnchor = currentShape.GetType().InvokeMember("Anchor", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentShape, null);
                                            // The old shape is removed before the new one is
                                            // added, so the two never sit in the header at the
                                            // same time.
                                            currentShape.GetType().InvokeMember("Delete", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentShape, null);

                                            /* paste */
                                            object LinkToFile = false;
                                            object SaveWithDocument = true;
                                            // The new picture gets the old Left, Top, Width,
                                            // Height and Anchor, which keeps its place and size.
                                            // The shape that AddPicture returns replaces
                                            // currentShape, so the wrap writes below go to the new
                                            // picture.
                                            currentShape = HeaderShapes.GetType().InvokeMember("AddPicture", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, HeaderShapes, new object[] { ToFilepath, LinkToFile, SaveWithDocument, ShapeLeft, ShapeTop, ShapeWidth, ShapeHeight, ShapeAnchor });

                                            HeaderShapes = Header.GetType().InvokeMember("Shapes", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, Header, null);
                                            // The saved wrap settings are written to the new
                                            // picture that AddPicture returned.
                                            WrapFormat = currentShape.GetType().InvokeMember("WrapFormat", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentShape, null);
                                            // The seven saved wrap values are written back one
                                            // property at a time with SetProperty, in the order
                                            // they were read.
                                            WrapFormat.GetType().InvokeMember("AllowOverlap", BindingFlags.SetProperty, null, WrapFormat, new object[] { WrapFormatAllowOverlap });
                                            WrapFormat.GetType().InvokeMember("DistanceBottom", BindingFlags.SetProperty, null, WrapFormat, new object[] { WrapFormatDistanceBottom });
                                            WrapFormat.GetType().InvokeMember("DistanceTop", BindingFlags.SetProperty, null, WrapFormat, new object[] { WrapFormatDistanceTop });
                                            WrapFormat.GetType().InvokeMember("DistanceLeft", BindingFlags.SetProperty, null, WrapFormat, new object[] { WrapFormatDistanceLeft });
                                            WrapFormat.GetType().InvokeMember("DistanceRight", BindingFlags.SetProperty, null, WrapFormat, new object[] { WrapFormatDistanceRight });
                                            WrapFormat.GetType().InvokeMember("Side", BindingFlags.SetProperty, null, WrapFormat, new object[] { WrapFormatSide });
                                            WrapFormat.GetType().InvokeMember("Type", BindingFlags.SetProperty, null, WrapFormat, new object[] { WrapFormatType });
                                        }
                                    }
                                }
                            }
                        }
                        else if (ReplaceType == ImageReplace.ReplaceTypeEnum.Footer)
                        {
                            // The footer branch reuses the header variable names but reads
                            // Footers, and otherwise follows the same steps as the header branch
                            // above.
                            Headers = Section.GetType().InvokeMember("Footers", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, Section, null);
                            object HeadersCount = Headers.GetType().InvokeMember("Count", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, Headers, null);
                            int l = Int32.Parse(HeadersCount.ToString());
                            // Each footer of the section is visited, so the picture at the chosen
                            // position is replaced in every footer that has one there.
                            for (int i = 1; i <= l; i += 1)
                            {
                                object Header = Section.GetType().InvokeMember("Footers", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, Section, new object[] { i });
                                object HeaderRange = Header.GetType().InvokeMember("Range", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, Header, null);
                                if (ImageType == ImageReplace.ImageTypeEnum.InlineShape || ImageType == ImageReplace.ImageTypeEnum.Both)
                                {
                                    object InlineShapes = HeaderRange.GetType().InvokeMember("InlineShapes", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, HeaderRange, null);
                                    object ShapesCount = InlineShapes.GetType().InvokeMember("Count", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, InlineShapes, null);
                                    int m = Int32.Parse(ShapesCount.ToString());
                                    int ToPaste = -1;
                                    // With m = 2 inline pictures and FromImageOrder 2, ToPaste is
                                    // 2 from the start or 2 - 2 + 1 = 1 from the end.
                                    if (FromImageOrder != -1 && FromStart) ToPaste = FromImageOrder; else if (FromImageOrder != -1 && !FromStart) ToPaste = m - FromImageOrder + 1;
                                    for (int n = 1; n <= m; n++)
                                    {
                                        if (n == ToPaste)
                                        {
                                            // The old picture is fetched by position, and its
                                            // range becomes the insertion point for the new
                                            // picture.
                                            object currentInlineShape = HeaderRange.GetType().InvokeMember("InlineShapes", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, HeaderRange, new object[] { n });

                                            object currentInlineShapeApplication = currentInlineShape.GetType().InvokeMember("Application", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentInlineShape, null);
                                            object currentInlineShapeSelection = currentInlineShapeApplication.GetType().InvokeMember("Selection", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentInlineShapeApplication, null);
                                            currentInlineShapeSelection.GetType().InvokeMember("MoveEnd", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentInlineShapeSelection, null);

                                            object currentInlineShapeRange = currentInlineShape.GetType().InvokeMember("Range", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentInlineShape, null);
                                            object LinkToFile = false;
                                            object SaveWithDocument = true;
                                            // The picture is embedded, not linked, because
                                            // LinkToFile is false and SaveWithDocument is true.
                                            // The old inline picture is deleted after this insert.
                                            InlineShapes.GetType().InvokeMember("AddPicture", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, InlineShapes, new object[] { ToFilepath, LinkToFile, SaveWithDocument, currentInlineShapeRange });
                                            
                                            /* pracujemo samo z prilepljenimi slikami, brisemo obstojece na originalnem dokumentu */
                                            currentInlineShape.GetType().InvokeMember("Delete", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentInlineShape, null);
                                        }
                                    }
                                }
                                // The floating-shape pass for footers matches the header pass:
                                // shapes are counted and picked through the footer's range, and
                                // the new picture is added through the footer's Shapes.
                                if (ImageType == ImageReplace.ImageTypeEnum.Shape || ImageType == ImageReplace.ImageTypeEnum.Both)
                                {
                                    object HeaderShapes = Header.GetType().InvokeMember("Shapes", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, Header, null);
                                    object HeaderRangeShapes = HeaderRange.GetType().InvokeMember("ShapeRange", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, HeaderRange, null);
                                    object ShapesCount = HeaderRangeShapes.GetType().InvokeMember("Count", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, HeaderRangeShapes, null);
                                    int m = Int32.Parse(ShapesCount.ToString());
                                    int ToPaste = -1;
                                    if (FromImageOrder != -1 && FromStart) ToPaste = FromImageOrder; else if (FromImageOrder != -1 && !FromStart) ToPaste = m - FromImageOrder + 1;
                                    for (int n = 1; n <= m; n++)
                                    {
                                        if (n == ToPaste)
                                        {
                                            object currentShape = HeaderRange.GetType().InvokeMember("ShapeRange", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, HeaderRange, new object[] { n });
                                            // Wrap settings and geometry are captured while the
                                            // old shape still exists, because they are copied onto
                                            // the new picture.
                                            object WrapFormat = currentShape.GetType().InvokeMember("WrapFormat", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentShape, null);
                                            object WrapFormatAllowOverlap = WrapFormat.GetType().InvokeMember("AllowOverlap", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, WrapFormat, null);
                                            object WrapFormatDistanceBottom = WrapFormat.GetType().InvokeMember("DistanceBottom", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, WrapFormat, null);
                                            object WrapFormatDistanceTop = WrapFormat.GetType().InvokeMember("DistanceTop", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, WrapFormat, null);
                                            object WrapFormatDistanceLeft = WrapFormat.GetType().InvokeMember("DistanceLeft", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, WrapFormat, null);
                                            object WrapFormatDistanceRight = WrapFormat.GetType().InvokeMember("DistanceRight", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, WrapFormat, null);
                                            object WrapFormatSide = WrapFormat.GetType().InvokeMember("Side", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, WrapFormat, null);
                                            object WrapFormatType = WrapFormat.GetType().InvokeMember("Type", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, WrapFormat, null);
                                            object ShapeTop = currentShape.GetType().InvokeMember("Top", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentShape, null);
                                            object ShapeLeft = currentShape.GetType().InvokeMember("Left", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentShape, null);
                                            object ShapeWidth = currentShape.GetType().InvokeMember("Width", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentShape, null);
                                            object ShapeHeight = currentShape.GetType().InvokeMember("Height", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentShape, null);
                                            object ShapeAnchor = currentShape.GetType().InvokeMember("Anchor", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentShape, null);
                                            // Deleting first means the picture added next is the
                                            // only one at this spot in the footer.
                                            currentShape.GetType().InvokeMember("Delete", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentShape, null);

                                            /* paste */
                                            object LinkToFile = false;
                                            object SaveWithDocument = true;
                                            // The shape is re-added with the saved geometry and
                                            // anchor. The wrap settings are written back below to
                                            // the new picture that AddPicture returns.
                                            currentShape = HeaderShapes.GetType().InvokeMember("AddPicture", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, HeaderShapes, new object[] { ToFilepath, LinkToFile, SaveWithDocument, ShapeLeft, ShapeTop, ShapeWidth, ShapeHeight, ShapeAnchor });

                                            HeaderShapes = Header.GetType().InvokeMember("Shapes", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, Header, null);
                                            // The wrap values saved earlier are written in the
                                            // same order they were read.
                                            WrapFormat = currentShape.GetType().InvokeMember("WrapFormat", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentShape, null);
                                            WrapFormat.GetType().InvokeMember("AllowOverlap", BindingFlags.SetProperty, null, WrapFormat, new object[] { WrapFormatAllowOverlap });
                                            WrapFormat.GetType().InvokeMember("DistanceBottom", BindingFlags.SetProperty, null, WrapFormat, new object[] { WrapFormatDistanceBottom });
                                            WrapFormat.GetType().InvokeMember("DistanceTop", BindingFlags.SetProperty, null, WrapFormat, new object[] { WrapFormatDistanceTop });
                                            WrapFormat.GetType().InvokeMember("DistanceLeft", BindingFlags.SetProperty, null, WrapFormat, new object[] { WrapFormatDistanceLeft });
                                            WrapFormat.GetType().InvokeMember("DistanceRight", BindingFlags.SetProperty, null, WrapFormat, new object[] { WrapFormatDistanceRight });
                                            WrapFormat.GetType().InvokeMember("Side", BindingFlags.SetProperty, null, WrapFormat, new object[] { WrapFormatSide });
                                            WrapFormat.GetType().InvokeMember("Type", BindingFlags.SetProperty, null, WrapFormat, new object[] { WrapFormatType });
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (ReplaceType == ImageReplace.ReplaceTypeEnum.Body)
                {
                    // Content is the range of the main document text, so body replacement skips
                    // headers and footers altogether.
                    object Content = doc.GetType().InvokeMember("Content", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, doc, null);
                    if (ImageType == ImageReplace.ImageTypeEnum.InlineShape || ImageType == ImageReplace.ImageTypeEnum.Both)
                    {
                        object InlineShapes = Content.GetType().InvokeMember("InlineShapes", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, Content, null);
                        object ShapesCount = InlineShapes.GetType().InvokeMember("Count", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, InlineShapes, null);
                        // Inline pictures are counted over the whole main text, so FromImageOrder
                        // here is a position in the document, not within one section.
                        int m = Int32.Parse(ShapesCount.ToString());
                        int ToPaste = -1;
                        // Example: 10 inline pictures and FromImageOrder 3 give ToPaste 3 from the
                        // start or 10 - 3 + 1 = 8 from the end. The value -1 matches nothing.
                        if (FromImageOrder != -1 && FromStart) ToPaste = FromImageOrder; else if (FromImageOrder != -1 && !FromStart) ToPaste = m - FromImageOrder + 1;
                        for (int n = 1; n <= m; n++)
                        {
                            if (n == ToPaste)
                            {
                                // The picture is looked up through Content with index n, the same
                                // collection that was counted above.
                                object currentInlineShape = Content.GetType().InvokeMember("InlineShapes", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, Content, new object[] { n });

                                object currentInlineShapeApplication = currentInlineShape.GetType().InvokeMember("Application", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentInlineShape, null);
                                object currentInlineShapeSelection = currentInlineShapeApplication.GetType().InvokeMember("Selection", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentInlineShapeApplication, null);
                                currentInlineShapeSelection.GetType().InvokeMember("MoveEnd", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentInlineShapeSelection, null);

                                object currentInlineShapeRange = currentInlineShape.GetType().InvokeMember("Range", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentInlineShape, null);
                                object LinkToFile = false;
                                object SaveWithDocument = true;
                                // The new picture goes at the old picture's range, and the old one
                                // is deleted right after the insert.
                                InlineShapes.GetType().InvokeMember("AddPicture", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, InlineShapes, new object[] { ToFilepath, LinkToFile, SaveWithDocument, currentInlineShapeRange });

                                /* pracujemo samo z prilepljenimi slikami, brisemo obstojece na originalnem dokumentu */
                                currentInlineShape.GetType().InvokeMember("Delete", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentInlineShape, null);
                            }
                        }
                    }
                    // Floating body shapes are counted and picked from the document's Shapes
                    // collection, not from a range, and the new picture is added through that same
                    // collection.
                    if (ImageType == ImageReplace.ImageTypeEnum.Shape || ImageType == ImageReplace.ImageTypeEnum.Both)
                    {
                        object Shapes = doc.GetType().InvokeMember("Shapes", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, doc, null);
                        object ShapesCount = Shapes.GetType().InvokeMember("Count", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, Shapes, null);
                        int m = Int32.Parse(ShapesCount.ToString());
                        int ToPaste = -1;
                        // Same position rule as for the other passes: with 6 shapes and
                        // FromImageOrder 2 from the end, ToPaste is 5.
                        if (FromImageOrder != -1 && FromStart) ToPaste = FromImageOrder; else if (FromImageOrder != -1 && !FromStart) ToPaste = m - FromImageOrder + 1;
                        for (int n = 1; n <= m; n++)
                        {
                            if (n == ToPaste)
                            {
                                // The shape is fetched by index n from the same collection that
                                // was counted.
                                object currentShape = doc.GetType().InvokeMember("Shapes", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, doc, new object[] { n });
                                // Every wrap setting and the geometry are read before the shape is
                                // removed, because they are reused on the new picture.
                                object WrapFormat = currentShape.GetType().InvokeMember("WrapFormat", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentShape, null);
                                object WrapFormatAllowOverlap = WrapFormat.GetType().InvokeMember("AllowOverlap", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, WrapFormat, null);
                                object WrapFormatDistanceBottom = WrapFormat.GetType().InvokeMember("DistanceBottom", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, WrapFormat, null);
                                object WrapFormatDistanceTop = WrapFormat.GetType().InvokeMember("DistanceTop", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, WrapFormat, null);
                                object WrapFormatDistanceLeft = WrapFormat.GetType().InvokeMember("DistanceLeft", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, WrapFormat, null);
                                object WrapFormatDistanceRight = WrapFormat.GetType().InvokeMember("DistanceRight", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, WrapFormat, null);
                                object WrapFormatSide = WrapFormat.GetType().InvokeMember("Side", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, WrapFormat, null);
                                object WrapFormatType = WrapFormat.GetType().InvokeMember("Type", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, WrapFormat, null);
                                object ShapeTop = currentShape.GetType().InvokeMember("Top", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentShape, null);
                                object ShapeLeft = currentShape.GetType().InvokeMember("Left", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentShape, null);
                                object ShapeWidth = currentShape.GetType().InvokeMember("Width", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentShape, null);
                                object ShapeHeight = currentShape.GetType().InvokeMember("Height", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentShape, null);
                                object ShapeAnchor = currentShape.GetType().InvokeMember("Anchor", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentShape, null);
                                // The old shape is removed in two steps: Select makes it Word's
                                // current selection, and the Delete below acts on that selection.
                                // The delete therefore relies on this Select succeeding first.
                                currentShape.GetType().InvokeMember("Select", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentShape, null);

                                object currentShapeApplication = currentShape.GetType().InvokeMember("Application", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentShape, null);
                                object currentShapeSelection = currentShapeApplication.GetType().InvokeMember("Selection", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentShapeApplication, null);
                                // Deletes whatever Word's application-wide selection holds, which
                                // at this point is the shape selected above.
                                currentShapeSelection.GetType().InvokeMember("Delete", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentShapeSelection, null);

                                /* paste */
                                object LinkToFile = false;
                                object SaveWithDocument = true;
                                // The new picture gets the old Left, Top, Width, Height and
                                // Anchor, and currentShape now refers to it so the wrap values go
                                // to the new picture.
                                currentShape = Shapes.GetType().InvokeMember("AddPicture", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, Shapes, new object[] { ToFilepath, LinkToFile, SaveWithDocument, ShapeLeft, ShapeTop, ShapeWidth, ShapeHeight, ShapeAnchor });

                                Shapes = doc.GetType().InvokeMember("Shapes", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, doc, null);
                                // The collection is fetched again after the insert, and the saved
                                // wrap settings are written to the new picture that AddPicture
                                // returned.
                                WrapFormat = currentShape.GetType().InvokeMember("WrapFormat", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, currentShape, null);
                                // Wrap values are restored in the order they were read, ending
                                // with Side and Type.
                                WrapFormat.GetType().InvokeMember("AllowOverlap", BindingFlags.SetProperty, null, WrapFormat, new object[] { WrapFormatAllowOverlap });
                                WrapFormat.GetType().InvokeMember("DistanceBottom", BindingFlags.SetProperty, null, WrapFormat, new object[] { WrapFormatDistanceBottom });
                                WrapFormat.GetType().InvokeMember("DistanceTop", BindingFlags.SetProperty, null, WrapFormat, new object[] { WrapFormatDistanceTop });
                                WrapFormat.GetType().InvokeMember("DistanceLeft", BindingFlags.SetProperty, null, WrapFormat, new object[] { WrapFormatDistanceLeft });
                                WrapFormat.GetType().InvokeMember("DistanceRight", BindingFlags.SetProperty, null, WrapFormat, new object[] { WrapFormatDistanceRight });
                                WrapFormat.GetType().InvokeMember("Side", BindingFlags.SetProperty, null, WrapFormat, new object[] { WrapFormatSide });
                                WrapFormat.GetType().InvokeMember("Type", BindingFlags.SetProperty, null, WrapFormat, new object[] { WrapFormatType });
                            }
                        }
                    }
                }

                // Saves to the file that was opened, so the original document is changed in place.
                // This line runs only if every step before it succeeded. When an exception occurs,
                // the edits made so far are not saved by this method.
                doc.GetType().InvokeMember("Save", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreReturn, null, doc, null);
                
                // The document is left open in Word here, and doc still refers to it after the
                // method returns.
                return true;
            }
            catch (Exception ex)
            {
                // Appends the translated message, the document path and the exception text to err,
                // and returns false so the caller can tell this document failed.
                this.err += TranslateHelper.Translate("Error could not Replace Image for Document") + " : " + DocumentFilepath + "\r\n" + ex.Message;
                return false;
            }
        }

        private object missing = System.Reflection.Missing.Value;
        private object yes = true;
        private object no = false;
        /// <summary>
        /// Holds Word's Documents collection from the last call, overwritten on every
        /// PerformReplace.
        /// </summary>
        private object oDocuments = null;
        /// <summary>
        /// Holds the document opened by the last PerformReplace. Every call reassigns it, so it
        /// refers to only one document at a time.
        /// </summary>
        private object doc = null;
        private object Shapes = null;
        private object ShapesCount = null;
        private object Shape = null;
        /// <summary>
        /// Set only in the header and footer path, where it holds the sections collection of the
        /// last opened document.
        /// </summary>
        private object Sections = null;
        /// <summary>
        /// Holds the headers or footers collection of the section visited last. Both branches write
        /// it, so after a call it reflects the last section processed.
        /// </summary>
        private object Headers = null;
        private object HeaderShapes = null;
    }
}
