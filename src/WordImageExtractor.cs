/*
 * Opens a Word document through late-bound COM calls and writes its pictures to image files under
 * Module.CurrentImagesDirectory. ExtractImages walks each section's headers and footers, then the
 * body. For each picture it selects it in Word, copies it to the clipboard, and runs
 * SaveInlineShape or SaveShapeToFile on a new STA thread, which it joins before going on. The
 * worker reads the clipboard, turns the image into a GDI+ image, saves it under a GUID name and
 * appends to ExtractedFilepaths and ExtractedFromToWordImages. Those lists and err are shared with
 * the workers, and this class never clears the lists, so repeated calls accumulate entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Web;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Threading;

namespace DocumentLogoReplacer
{
    /// <summary>
    /// Class WordImageExtractor.
    /// </summary>
    public class WordImageExtractor
    {
        /// <summary>
        /// The extracted filepaths
        /// </summary>
        public List<string> ExtractedFilepaths = new List<string>();
        /// <summary>
        /// The extracted from to word images
        /// </summary>
        public List<FromToWordImage> ExtractedFromToWordImages = new List<FromToWordImage>();

        /// <summary>
        /// Late-bound COM handles are held on the instance rather than as locals. ExtractImages
        /// assigns oDocuments, doc, Sections and Headers, so after a call they still point at the
        /// objects of the last document it opened.
        /// </summary>
        private object missing = System.Reflection.Missing.Value;
        private object yes = true;
        private object no = false;
        private object oDocuments = null;
        private object doc = null;
        private object Shapes = null;
        private object ShapesCount = null;
        private object Shape = null;
        /// <summary>
        /// Headers first holds a section's header collection and is then reassigned to the same
        /// section's footer collection. After a run with at least one section, it refers to the
        /// last section's footers.
        /// </summary>
        private object Sections = null;
        private object Headers = null;
        private object HeaderShapes = null;
        /// <summary>
        /// The err
        /// </summary>
        public string err = "";

        /// <summary>
        /// Extracts the images.
        /// </summary>
        /// <param name="filepath">The filepath.</param>
        /// <returns>System.Boolean.</returns>
        public bool ExtractImages(string filepath)
        {
            // err is cleared only here. Worker threads append their own messages during the same
            // call, so err can be non-empty even when this method returns true.
            err = "";

            object oSelection = null;

            // This is a placeholder only; each loop below overwrites shapecount with a fresh Count
            // before iterating.
            int shapecount = -1;
            object oShapeCount = null;

            object oHeaderShapes = null;
            object oHeaderRange = null;
            object oHeader = null;
            try
            {
                //**Create an instance for word app**
                OfficeHelper.CreateWordApplication();

                //**Get the document object**
                oDocuments = OfficeHelper.WordApp.GetType().InvokeMember("Documents",
               System.Reflection.BindingFlags.InvokeMethod |
               System.Reflection.BindingFlags.GetProperty,
               null, OfficeHelper.WordApp, null);

                // Open receives just one positional argument, the file path, and every other Open
                // parameter is left to Word's defaults.
                object[] paras = new object[1];
                paras[0] = filepath;
                doc = oDocuments.GetType().InvokeMember("Open",
               System.Reflection.BindingFlags.InvokeMethod |
               System.Reflection.BindingFlags.GetProperty,
               null, oDocuments, paras);
                // Blocks the calling thread for 200 ms after Open returns and before the
                // document's Sections are first read.
                System.Threading.Thread.Sleep(200);

                Sections = doc.GetType().InvokeMember("Sections",
               System.Reflection.BindingFlags.InvokeMethod |
               System.Reflection.BindingFlags.GetProperty,
               null, doc, null);
                object secCount = Sections.GetType().InvokeMember("Count",
                System.Reflection.BindingFlags.InvokeMethod |
                System.Reflection.BindingFlags.GetProperty,
                null, Sections, null);
                
                // Count comes back boxed from the COM call and is unboxed as int. A count of zero
                // skips the whole section loop and goes straight to the body passes.
                int seccount = (int)secCount;

                // Word collections are 1-based, so s runs from 1 to seccount inclusive. Each
                // section is fetched by passing s as the argument of Sections.
                for (int s = 1; s <= seccount; s++)
                {
                    object section =
                     doc.GetType().InvokeMember("Sections",
                     System.Reflection.BindingFlags.InvokeMethod |
                     System.Reflection.BindingFlags.GetProperty,
                     null, doc, new object[] { s });

                   // The header collection is stored in the Headers field; the same field is
                   // reused for footers further down.
                   Headers = section.GetType().InvokeMember("Headers",
                   System.Reflection.BindingFlags.InvokeMethod |
                   System.Reflection.BindingFlags.GetProperty,
                   null, section, null);
                  object HeaderCount = Headers.GetType().InvokeMember("Count",
                  System.Reflection.BindingFlags.InvokeMethod |
                  System.Reflection.BindingFlags.GetProperty,
                  null, Headers, null);

                  int Headercount = (int)HeaderCount;

                    // For each header index h, the header object is fetched anew from the section
                    // and its Range read. Two passes then run over that range: inline pictures
                    // first, floating shapes second.
                    for (int h = 1; h <= Headercount; h++)
                {
                    oHeader = section.GetType().InvokeMember("Headers",
                System.Reflection.BindingFlags.InvokeMethod |
                System.Reflection.BindingFlags.GetProperty,
                null, section, new object[1] { h });

                    // Range spans the header's content, and both the inline pictures and the
                    // floating shapes below are taken from it.
                    oHeaderRange = oHeader.GetType().InvokeMember("Range",
                   System.Reflection.BindingFlags.InvokeMethod |
                   System.Reflection.BindingFlags.GetProperty,
                   null, oHeader, null);

                    // Inline pictures are read from the header's Range, and floating ones below
                    // from its ShapeRange, which holds only this header's. The two are recorded
                    // with different kinds, so the same index number can refer to two different
                    // pictures.
                    oHeaderShapes = oHeaderRange.GetType().InvokeMember("InlineShapes",
                  System.Reflection.BindingFlags.InvokeMethod |
                  System.Reflection.BindingFlags.GetProperty,
                  null, oHeaderRange, null);

                    oShapeCount = oHeaderShapes.GetType().InvokeMember("Count",
                      System.Reflection.BindingFlags.InvokeMethod |
                      System.Reflection.BindingFlags.GetProperty,
                      null, oHeaderShapes, null);

                    // Example: a header holding two inline pictures gives shapecount 2. The loop
                    // below then copies and saves picture 1, then picture 2, each recorded with
                    // ShapeNr equal to i.
                    shapecount = (int)oShapeCount;

                    for (int i = 1; i <= shapecount; i++)
                    {
                        object oShape =
                         oHeaderRange.GetType().InvokeMember("InlineShapes",
                         System.Reflection.BindingFlags.InvokeMethod |
                         System.Reflection.BindingFlags.GetProperty,
                         null, oHeaderRange, new object[] { i });

                        // Copy acts on Word's current selection, not on the shape. So the shape is
                        // selected first, then the application's Selection object is fetched and
                        // copied, which puts the picture on the system clipboard for the worker to
                        // read.
                        oShape.GetType().InvokeMember("Select",
                         System.Reflection.BindingFlags.InvokeMethod |
                         System.Reflection.BindingFlags.GetProperty,
                         null, oShape, null);
                        oSelection =
                          OfficeHelper.WordApp.GetType().InvokeMember("Selection",
                          System.Reflection.BindingFlags.InvokeMethod |
                          System.Reflection.BindingFlags.GetProperty,
                          null, OfficeHelper.WordApp, null);
                        oSelection.GetType().InvokeMember("Copy",
                          System.Reflection.BindingFlags.InvokeMethod |
                          System.Reflection.BindingFlags.GetProperty,
                          null, oSelection, null);

                        // Only ShapeNr, WordFilepath and the kind are set here. ShapeNr is the
                        // position within this header's InlineShapes and restarts at 1 for every
                        // header and section; this code sets no header or section number.
                        FromToWordImage owim = new FromToWordImage();
                        owim.ShapeNr = i;
                        owim.WordFilepath = filepath;
                        owim.FromToWordImageType = FromToWordImage.FromToWordImageTypeEnum.HeaderInlineShape;
                        // The WPF Clipboard class needs a single-threaded apartment, so the
                        // reading is done on a fresh thread marked STA before Start. Without
                        // SetApartmentState the thread would run in the multithreaded apartment,
                        // and the clipboard calls in the worker would fail.
                        System.Threading.Thread saveimage =
                          new System.Threading.Thread(new ParameterizedThreadStart(SaveInlineShape));
                        saveimage.SetApartmentState(System.Threading.ApartmentState.STA);
                        saveimage.Start(owim);
                        // Join waits for the worker to finish before the next picture is copied.
                        // This keeps the clipboard holding this picture while it is read, and
                        // means only one thread at a time adds to the shared lists and err.
                        saveimage.Join();
                        
                    }


                    // This is the second pass over the same header range, now over its floating
                    // shapes. oHeaderShapes is reused to hold the ShapeRange collection, only for
                    // its Count.
                    oHeaderShapes = oHeaderRange.GetType().InvokeMember("ShapeRange",
                   System.Reflection.BindingFlags.InvokeMethod |
                   System.Reflection.BindingFlags.GetProperty,
                   null, oHeaderRange, null);

                    oShapeCount = oHeaderShapes.GetType().InvokeMember("Count",
                      System.Reflection.BindingFlags.InvokeMethod |
                      System.Reflection.BindingFlags.GetProperty,
                      null, oHeaderShapes, null);

                    shapecount = (int)oShapeCount;

                    for (int i = 1; i <= shapecount; i++)
                    {
                        // Each floating shape is fetched by passing i to ShapeRange. It is then
                        // selected with the single argument true before the same Selection and
                        // Copy sequence as the inline pass.
                        object oShape =
                         oHeaderRange.GetType().InvokeMember("ShapeRange",
                         System.Reflection.BindingFlags.InvokeMethod |
                         System.Reflection.BindingFlags.GetProperty,
                         null, oHeaderRange, new object[] { i });

                        oShape.GetType().InvokeMember("Select",
                         System.Reflection.BindingFlags.InvokeMethod |
                         System.Reflection.BindingFlags.GetProperty,
                         null, oShape, new object[] { true });
                        
                        oSelection =
                          OfficeHelper.WordApp.GetType().InvokeMember("Selection",
                          System.Reflection.BindingFlags.InvokeMethod |
                          System.Reflection.BindingFlags.GetProperty,
                          null, OfficeHelper.WordApp, null);

                        oSelection.GetType().InvokeMember("Copy",
                          System.Reflection.BindingFlags.InvokeMethod |
                          System.Reflection.BindingFlags.GetProperty,
                          null, oSelection, null);

                        FromToWordImage owim = new FromToWordImage();
                        owim.ShapeNr = i;
                        owim.WordFilepath = filepath;
                        // These shapes are saved through SaveInlineShape like the inline pictures,
                        // so only the clipboard's Bitmap format is used for them.
                        owim.FromToWordImageType = FromToWordImage.FromToWordImageTypeEnum.HeaderShape;
                        System.Threading.Thread saveimage =
                          new System.Threading.Thread(new ParameterizedThreadStart(SaveInlineShape));
                        saveimage.SetApartmentState(System.Threading.ApartmentState.STA);
                        saveimage.Start(owim);
                        saveimage.Join();
                    }
                    
                }

                // Footers are handled inside the same section iteration, after all of its headers,
                // with the same two passes. The Headers field and the oHeader variables are reused
                // to hold footer objects.
                Headers = section.GetType().InvokeMember("Footers",
               System.Reflection.BindingFlags.InvokeMethod |
               System.Reflection.BindingFlags.GetProperty,
               null, section, null);
                object FooterCount = Headers.GetType().InvokeMember("Count",
               System.Reflection.BindingFlags.InvokeMethod |
               System.Reflection.BindingFlags.GetProperty,
               null, Headers, null);

                // Example: a section whose Footers Count is 3 gives footer indices 1, 2 and 3,
                // each fetched by passing h to Footers.
                int Footercount = (int)FooterCount;

                for (int h = 1; h <= Footercount; h++)
                {
                    oHeader = section.GetType().InvokeMember("Footers",
                System.Reflection.BindingFlags.InvokeMethod |
                System.Reflection.BindingFlags.GetProperty,
                null, section, new object[1] { h });

                    oHeaderRange = oHeader.GetType().InvokeMember("Range",
                   System.Reflection.BindingFlags.InvokeMethod |
                   System.Reflection.BindingFlags.GetProperty,
                   null, oHeader, null);

                    oHeaderShapes = oHeaderRange.GetType().InvokeMember("InlineShapes",
                  System.Reflection.BindingFlags.InvokeMethod |
                  System.Reflection.BindingFlags.GetProperty,
                  null, oHeaderRange, null);

                    oShapeCount = oHeaderShapes.GetType().InvokeMember("Count",
                      System.Reflection.BindingFlags.InvokeMethod |
                      System.Reflection.BindingFlags.GetProperty,
                      null, oHeaderShapes, null);

                    shapecount = (int)oShapeCount;

                    for (int i = 1; i <= shapecount; i++)
                    {
                        object oShape =
                         oHeaderRange.GetType().InvokeMember("InlineShapes",
                         System.Reflection.BindingFlags.InvokeMethod |
                         System.Reflection.BindingFlags.GetProperty,
                         null, oHeaderRange, new object[] { i });

                        oShape.GetType().InvokeMember("Select",
                         System.Reflection.BindingFlags.InvokeMethod |
                         System.Reflection.BindingFlags.GetProperty,
                         null, oShape, null);
                        oSelection =
                          OfficeHelper.WordApp.GetType().InvokeMember("Selection",
                          System.Reflection.BindingFlags.InvokeMethod |
                          System.Reflection.BindingFlags.GetProperty,
                          null, OfficeHelper.WordApp, null);

                        oSelection.GetType().InvokeMember("Copy",
                          System.Reflection.BindingFlags.InvokeMethod |
                          System.Reflection.BindingFlags.GetProperty,
                          null, oSelection, null);

                        FromToWordImage owim = new FromToWordImage();
                        owim.ShapeNr = i;
                        owim.WordFilepath = filepath;
                        // Recorded as FooterInlineShape; ShapeNr again counts from 1 within this
                        // one footer's InlineShapes.
                        owim.FromToWordImageType = FromToWordImage.FromToWordImageTypeEnum.FooterInlineShape;
                        System.Threading.Thread saveimage =
                          new System.Threading.Thread(new ParameterizedThreadStart(SaveInlineShape));
                        saveimage.SetApartmentState(System.Threading.ApartmentState.STA);
                        saveimage.Start(owim);
                        saveimage.Join();

                    }

                    oHeaderShapes = oHeaderRange.GetType().InvokeMember("ShapeRange",
                   System.Reflection.BindingFlags.InvokeMethod |
                   System.Reflection.BindingFlags.GetProperty,
                   null, oHeaderRange, null);

                    oShapeCount = oHeaderShapes.GetType().InvokeMember("Count",
                      System.Reflection.BindingFlags.InvokeMethod |
                      System.Reflection.BindingFlags.GetProperty,
                      null, oHeaderShapes, null);

                    shapecount = (int)oShapeCount;

                    for (int i = 1; i <= shapecount; i++)
                    {
                        object oShape =
                         oHeaderRange.GetType().InvokeMember("ShapeRange",
                         System.Reflection.BindingFlags.InvokeMethod |
                         System.Reflection.BindingFlags.GetProperty,
                         null, oHeaderRange, new object[] { i });

                        oShape.GetType().InvokeMember("Select",
                         System.Reflection.BindingFlags.InvokeMethod |
                         System.Reflection.BindingFlags.GetProperty,
                         null, oShape, null);
                        oSelection =
                          OfficeHelper.WordApp.GetType().InvokeMember("Selection",
                          System.Reflection.BindingFlags.InvokeMethod |
                          System.Reflection.BindingFlags.GetProperty,
                          null, OfficeHelper.WordApp, null);

                        oSelection.GetType().InvokeMember("Copy",
                          System.Reflection.BindingFlags.InvokeMethod |
                          System.Reflection.BindingFlags.GetProperty,
                          null, oSelection, null);

                        FromToWordImage owim = new FromToWordImage();
                        owim.ShapeNr = i;
                        owim.WordFilepath = filepath;
                        // Footer floating shapes also go through SaveInlineShape, not
                        // SaveShapeToFile, so they likewise depend on the Bitmap clipboard format
                        // alone.
                        owim.FromToWordImageType = FromToWordImage.FromToWordImageTypeEnum.FooterShape;
                        System.Threading.Thread saveimage =
                          new System.Threading.Thread(new ParameterizedThreadStart(SaveInlineShape));
                        saveimage.SetApartmentState(System.Threading.ApartmentState.STA);
                        saveimage.Start(owim);
                        saveimage.Join();
                    }
                }

                }

                // Content is the document's main text range. It is read here but used only after
                // the body Shapes loop, for the body's inline pictures.
                object content = doc.GetType().InvokeMember("Content",
               System.Reflection.BindingFlags.InvokeMethod |
               System.Reflection.BindingFlags.GetProperty,
               null, doc, null);

                // The body passes start after every section's headers and footers are done. Shapes
                // is read from the document itself, with oHeaderShapes reused to hold the
                // collection.
                oHeaderShapes = doc.GetType().InvokeMember("Shapes",
               System.Reflection.BindingFlags.InvokeMethod |
               System.Reflection.BindingFlags.GetProperty,
               null, doc, null);

               oShapeCount = oHeaderShapes.GetType().InvokeMember("Count",
                 System.Reflection.BindingFlags.InvokeMethod |
                 System.Reflection.BindingFlags.GetProperty,
                 null, oHeaderShapes, null);

               shapecount = (int)oShapeCount;

                for (int i = 1; i <= shapecount; i++)
                {
                    // Each shape is fetched by passing i to the document's Shapes. The object is
                    // kept because it is handed to the worker inside the record.
                    object oShape =
                     doc.GetType().InvokeMember("Shapes",
                     System.Reflection.BindingFlags.InvokeMethod |
                     System.Reflection.BindingFlags.GetProperty,
                     null, doc, new object[] { i });

                    // This Select and Copy on the calling thread is repeated inside
                    // SaveShapeToFile. That method selects ShapeObject and copies again on the
                    // worker thread before reading the clipboard.
                    oShape.GetType().InvokeMember("Select",
                     System.Reflection.BindingFlags.InvokeMethod |
                     System.Reflection.BindingFlags.GetProperty,
                     null, oShape, null);

                    oSelection =
                      OfficeHelper.WordApp.GetType().InvokeMember("Selection",
                      System.Reflection.BindingFlags.InvokeMethod |
                      System.Reflection.BindingFlags.GetProperty,
                      null, OfficeHelper.WordApp, null);
                    oSelection.GetType().InvokeMember("Copy",
                      System.Reflection.BindingFlags.InvokeMethod |
                      System.Reflection.BindingFlags.GetProperty,
                      null, oSelection, null);

                    // Unlike the other passes, this record carries live COM objects: the Word
                    // application, the document and this shape. SaveShapeToFile reads ShapeObject
                    // from it and takes the application from OfficeHelper.WordApp.
                    FromToWordImage owim = new FromToWordImage();
                    owim.ShapeNr = i;
                    owim.WordFilepath = filepath;
                    owim.WordApplication = OfficeHelper.WordApp;
                    owim.DocObject = doc;
                    owim.ShapeObject = oShape;
                    owim.FromToWordImageType = FromToWordImage.FromToWordImageTypeEnum.DocumentShape;

                    // SaveShapeToFile, unlike SaveInlineShape, also accepts PNG, JPG, JPEG, TIFF
                    // or GIF clipboard formats when no Bitmap is offered.
                    System.Threading.Thread saveimage =
                      new System.Threading.Thread(new ParameterizedThreadStart(SaveShapeToFile));
                    saveimage.SetApartmentState(System.Threading.ApartmentState.STA);
                    saveimage.Start(owim);
                    saveimage.Join();
                }
                // Last pass: inline pictures of the main text range, fetched through Content's
                // InlineShapes, recorded as DocumentInlineShape and saved through SaveInlineShape.
                oHeaderShapes = content.GetType().InvokeMember("InlineShapes",
               System.Reflection.BindingFlags.InvokeMethod |
               System.Reflection.BindingFlags.GetProperty,
               null, content, null);

                oShapeCount = oHeaderShapes.GetType().InvokeMember("Count",
                  System.Reflection.BindingFlags.InvokeMethod |
                  System.Reflection.BindingFlags.GetProperty,
                  null, oHeaderShapes, null);

                shapecount = (int)oShapeCount;

                for (int i = 1; i <= shapecount; i++)
                {
                    object oShape =
                     content.GetType().InvokeMember("InlineShapes",
                     System.Reflection.BindingFlags.InvokeMethod |
                     System.Reflection.BindingFlags.GetProperty,
                     null, content, new object[] { i });

                    oShape.GetType().InvokeMember("Select",
                     System.Reflection.BindingFlags.InvokeMethod |
                     System.Reflection.BindingFlags.GetProperty,
                     null, oShape, null);
                    oSelection =
                      OfficeHelper.WordApp.GetType().InvokeMember("Selection",
                      System.Reflection.BindingFlags.InvokeMethod |
                      System.Reflection.BindingFlags.GetProperty,
                      null, OfficeHelper.WordApp, null);

                    oSelection.GetType().InvokeMember("Copy",
                      System.Reflection.BindingFlags.InvokeMethod |
                      System.Reflection.BindingFlags.GetProperty,
                      null, oSelection, null);

                    FromToWordImage owim = new FromToWordImage();
                    owim.ShapeNr = i;
                    owim.WordFilepath = filepath;
                    owim.FromToWordImageType = FromToWordImage.FromToWordImageTypeEnum.DocumentInlineShape;
                    System.Threading.Thread saveimage =
                      new System.Threading.Thread(new ParameterizedThreadStart(SaveInlineShape));
                    saveimage.SetApartmentState(System.Threading.ApartmentState.STA);
                    saveimage.Start(owim);
                    saveimage.Join();

                }
                // This is reached only when every COM call above succeeded. Failures inside the
                // worker threads are caught there and only appended to err, so they do not change
                // this result.
                return true;
            }
            catch (Exception ex)
            {
             // Any exception from a COM call or cast ends the whole scan at that point. Images
             // saved before the failure stay in both lists, and err gets the translated message,
             // the file path and the exception message.
             err = err + TranslateHelper.Translate("Error could not Replace Image for Document") + " : " + filepath + "\r\n" + ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Converts the WPF pixels to premultiplied 32-bit BGRA, the layout of a 32-bit
        /// premultiplied ARGB GDI+ bitmap, and copies them into one.
        /// </summary>
        private System.Drawing.Bitmap GetBitmap(BitmapSource source)
        {
            // Example: a 100 x 50 source becomes a Pbgra32 view with 4 bytes per pixel. This
            // matches Format32bppPArgb, whose byte order in memory is blue, green, red, alpha.
            source = new FormatConvertedBitmap(source, System.Windows.Media.PixelFormats.Pbgra32, null, 0);
            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(
              source.PixelWidth,
              source.PixelHeight,
              System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            // LockBits exposes the bitmap's pixel buffer for writing. Stride is the byte length of
            // one row, 400 for the 100-pixel-wide example.
            System.Drawing.Imaging.BitmapData data = bmp.LockBits(
              new System.Drawing.Rectangle(System.Drawing.Point.Empty, bmp.Size),
              System.Drawing.Imaging.ImageLockMode.WriteOnly,
              System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            // Int32Rect.Empty copies the whole image. The buffer size passed is Height times
            // Stride, 50 times 400 = 20000 bytes in the example, so the copy fills exactly the
            // locked area.
            source.CopyPixels(
              Int32Rect.Empty,
              data.Scan0,
              data.Height * data.Stride,
              data.Stride);
            // The bits must be unlocked before the bitmap is saved; both callers here dispose the
            // returned bitmap with using.
            bmp.UnlockBits(data);
            return bmp;
        }
        /// <summary>
        /// Saves the inline shape.
        /// </summary>
        /// <param name="owim">The owim.</param>
        protected void SaveInlineShape(object owim)
        {
            // All failures are caught and appended to err, so a picture that cannot be read or
            // saved is skipped and the caller's loop goes on.
            try
            {if (System.Windows.Clipboard.GetDataObject() != null)
                {
                    IDataObject data = Clipboard.GetDataObject();
                    // Only the Bitmap format is handled. If the clipboard holds no bitmap, nothing
                    // is saved, recorded or reported.
                    if (data.GetDataPresent(System.Windows.DataFormats.Bitmap))
                    {
                        // The second argument allows conversion to Bitmap. The result is cast to
                        // InteropBitmap, and any other returned type raises an exception that ends
                        // up in err.
                        InteropBitmap image = (InteropBitmap)data.GetData(System.Windows.DataFormats.Bitmap, true);
                         using (System.Drawing.Bitmap drawing = GetBitmap(image))
                         {
                            // A new GUID per image gives each file its own name in
                            // Module.CurrentImagesDirectory, so pictures from different documents
                            // or runs do not overwrite one another.
                            string outputFilepath = Path.Combine(Module.CurrentImagesDirectory, Guid.NewGuid().ToString() + ".bmp");
                            // The path is listed before Save runs, so if Save throws,
                            // ExtractedFilepaths keeps a path that has no record in
                            // ExtractedFromToWordImages.
                            ExtractedFilepaths.Add(outputFilepath);
                            drawing.Save(outputFilepath);
                            // The record created by ExtractImages is completed in place with the
                            // image path and then appended. A null cast result would throw inside
                            // the try and be reported through err.
                            FromToWordImage ftwimage = owim as FromToWordImage;
                            ftwimage.ImageFilepath = outputFilepath;
                            ExtractedFromToWordImages.Add(ftwimage);
                         }
                    }
                }
            }
            catch (Exception ex)
            {
                // Messages accumulate across pictures, each followed by a blank line, and
                // ExtractImages does not reset err until its next call.
                err = err + "Error could not save Inline Shape ! " + ex.Message + "\r\n\r\n";
            }
        }

        /// <summary>
        /// Saves the shape to file.
        /// </summary>
        /// <param name="owim">The owim.</param>
        protected void SaveShapeToFile(object owim)
        {
            try
            {
                // Unlike SaveInlineShape, this worker does its own Select and Copy of the shape
                // taken from the record, then reads the clipboard on this STA thread.
                FromToWordImage fromwimage = owim as FromToWordImage;
                fromwimage.ShapeObject.GetType().InvokeMember("Select",
System.Reflection.BindingFlags.InvokeMethod |
System.Reflection.BindingFlags.GetProperty,
null, fromwimage.ShapeObject, null);

                object selection =
      OfficeHelper.WordApp.GetType().InvokeMember("Selection",
      System.Reflection.BindingFlags.InvokeMethod |
      System.Reflection.BindingFlags.GetProperty,
      null, OfficeHelper.WordApp, null);
                selection.GetType().InvokeMember("Copy",
                  System.Reflection.BindingFlags.InvokeMethod |
                  System.Reflection.BindingFlags.GetProperty,
                  null, selection, null);
    
                // The clipboard is read right after the Copy above. A null data object skips
                // everything without recording anything.
                IDataObject data = Clipboard.GetDataObject();
           
                if (data != null)
                {
                    // Formats are tried in a fixed order: Bitmap, PNG, JPG, JPEG, TIFF, GIF. Only
                    // the first one present is used, and if none is present the shape is skipped
                    // without a message.
                    if (data.GetDataPresent(System.Windows.DataFormats.Bitmap))
                    {
                        // WPF's clipboard hands back a BitmapSource, converted as in SaveInlineShape.
                        InteropBitmap drawing = (InteropBitmap)data.GetData(System.Windows.DataFormats.Bitmap, true);
                        using (System.Drawing.Bitmap drawingbitmap = GetBitmap(drawing))
                        {
                            string outputFilepath = Path.Combine(Module.CurrentImagesDirectory, Guid.NewGuid().ToString() + ".bmp");
                            ExtractedFilepaths.Add(outputFilepath);
                            drawingbitmap.Save(outputFilepath);
                            FromToWordImage ftwimage = owim as FromToWordImage;
                            ftwimage.ImageFilepath = outputFilepath;
                            ExtractedFromToWordImages.Add(ftwimage);
                        }
                    }
                    else if (data.GetDataPresent("PNG"))
                    {
                        // The PNG data arrives as a stream and is copied into a byte array before
                        // decoding.
                        Stream pngStream = (Stream)data.GetData("PNG");
                        byte[] bytes;
                     
                            // length counts down the bytes still expected, starting from the
                            // stream's full Length.
                            long length = pngStream.Length;
                            // Disposing reader at the end of this block also closes pngStream; by
                            // then its contents are already in bytes.
                            using (StreamReader reader = new StreamReader(pngStream))
                            {
                         using (MemoryStream ms = new MemoryStream())
                            {
     
                               // Example with Length 2500: reads of 1024, 1024 and 452 bytes leave
                               // length at 1476, 452 and then -572, and the loop stops after the
                               // third read. It also stops early if Read returns 0.
                               while (true)
                                {
                                    // Math.Min keeps the last buffer no larger than the bytes
                                    // still expected. With length 0 the buffer is empty, Read
                                    // returns 0 and bytes ends up empty.
                                    byte[] readerByte = new byte[Math.Min(length, 1024)];
                                    length -= 1024;
                                    int ReadNum = pngStream.Read(readerByte, 0, readerByte.Length);
                                    if (ReadNum > 0) ms.Write(readerByte, 0, ReadNum);
                                    if (ReadNum <= 0 || length <= 0)
                                    {
                                        bytes  = ms.ToArray();
                                        break;
                                    }
                                 }
                            }
                            }
                           
                            // The MemoryStream stays open around the Image until after Save, as
                            // GDI+ requires for an image created from a stream.
                            using (MemoryStream pngStream1 = new MemoryStream(bytes))
                            {
                                // FromStream throws on empty or undecodable data; that exception
                                // is caught below and appended to err.
                                using (System.Drawing.Image drawingPNGStream = System.Drawing.Image.FromStream(pngStream1))
                                {
                                string outputFilepath = Path.Combine(Module.CurrentImagesDirectory, Guid.NewGuid().ToString() + ".bmp");
                                ExtractedFilepaths.Add(outputFilepath);
                                
                                // Whatever the clipboard format, the file is written as BMP under
                                // a .bmp name.
                                drawingPNGStream.Save(outputFilepath, System.Drawing.Imaging.ImageFormat.Bmp);
                                FromToWordImage ftwimage = owim as FromToWordImage;
                                ftwimage.ImageFilepath = outputFilepath;
                                ExtractedFromToWordImages.Add(ftwimage);
                                }
                            }
                    }
                    else if (data.GetDataPresent("JPG"))
                    {
                        // Same copy, decode and save sequence as the PNG branch, for the JPG
                        // clipboard format.
                        Stream pngStream = (Stream)data.GetData("JPG");
                        byte[] bytes;

                        long length = pngStream.Length;
                        using (StreamReader reader = new StreamReader(pngStream))
                        {
                        using (MemoryStream ms = new MemoryStream())
                        {

                            while (true)
                            {
                                byte[] readerByte = new byte[Math.Min(length, 1024)];
                                length -= 1024;
                                int ReadNum = pngStream.Read(readerByte, 0, readerByte.Length);
                                if (ReadNum > 0) ms.Write(readerByte, 0, ReadNum);
                                if (ReadNum <= 0 || length <= 0)
                                {
                                    bytes = ms.ToArray();
                                    break;
                                }
                            }
                        }
                        }

                        using (MemoryStream pngStream1 = new MemoryStream(bytes))
                        {
                            using (System.Drawing.Image drawingPNGStream = System.Drawing.Image.FromStream(pngStream1))
                            {
                                string outputFilepath = Path.Combine(Module.CurrentImagesDirectory, Guid.NewGuid().ToString() + ".bmp");
                                ExtractedFilepaths.Add(outputFilepath);
                                
                                drawingPNGStream.Save(outputFilepath, System.Drawing.Imaging.ImageFormat.Bmp);
                                FromToWordImage ftwimage = owim as FromToWordImage;
                                ftwimage.ImageFilepath = outputFilepath;
                                ExtractedFromToWordImages.Add(ftwimage);
                            }
                        }
                    }
                    else if (data.GetDataPresent("JPEG"))
                    {
                        // Same sequence again, for the JPEG clipboard format.
                        Stream pngStream = (Stream)data.GetData("JPEG");
                        byte[] bytes;

                        long length = pngStream.Length;
                        using (StreamReader reader = new StreamReader(pngStream))
                        {
                        using (MemoryStream ms = new MemoryStream())
                        {

                            while (true)
                            {
                                byte[] readerByte = new byte[Math.Min(length, 1024)];
                                length -= 1024;
                                int ReadNum = pngStream.Read(readerByte, 0, readerByte.Length);
                                if (ReadNum > 0) ms.Write(readerByte, 0, ReadNum);
                                if (ReadNum <= 0 || length <= 0)
                                {
                                    bytes = ms.ToArray();
                                    break;
                                }
                            }
                        }
                        }

                        using (MemoryStream pngStream1 = new MemoryStream(bytes))
                        {
                            using (System.Drawing.Image drawingPNGStream = System.Drawing.Image.FromStream(pngStream1))
                            {
                                string outputFilepath = Path.Combine(Module.CurrentImagesDirectory, Guid.NewGuid().ToString() + ".bmp");
                                ExtractedFilepaths.Add(outputFilepath);

                                drawingPNGStream.Save(outputFilepath, System.Drawing.Imaging.ImageFormat.Bmp);
                                FromToWordImage ftwimage = owim as FromToWordImage;
                                ftwimage.ImageFilepath = outputFilepath;
                                ExtractedFromToWordImages.Add(ftwimage);
                            }
                        }
                    }
                    else if (data.GetDataPresent("TIFF"))
                    {
                        // Same sequence, for the TIFF clipboard format.
                        Stream pngStream = (Stream)data.GetData("TIFF");
                        byte[] bytes;

                        long length = pngStream.Length;
                        using (StreamReader reader = new StreamReader(pngStream))
                        {
                        using (MemoryStream ms = new MemoryStream())
                        {

                            while (true)
                            {
                                byte[] readerByte = new byte[Math.Min(length, 1024)];
                                length -= 1024;
                                int ReadNum = pngStream.Read(readerByte, 0, readerByte.Length);
                                if (ReadNum > 0) ms.Write(readerByte, 0, ReadNum);
                                if (ReadNum <= 0 || length <= 0)
                                {
                                    bytes = ms.ToArray();
                                    break;
                                }
                            }
                        }
                        }

                        using (MemoryStream pngStream1 = new MemoryStream(bytes))
                        {
                            using (System.Drawing.Image drawingPNGStream = System.Drawing.Image.FromStream(pngStream1))
                            {
                                string outputFilepath = Path.Combine(Module.CurrentImagesDirectory, Guid.NewGuid().ToString() + ".bmp");
                                ExtractedFilepaths.Add(outputFilepath);

                                drawingPNGStream.Save(outputFilepath, System.Drawing.Imaging.ImageFormat.Bmp);
                                FromToWordImage ftwimage = owim as FromToWordImage;
                                ftwimage.ImageFilepath = outputFilepath;
                                ExtractedFromToWordImages.Add(ftwimage);
                            }
                        }
                    }
                    else if (data.GetDataPresent("GIF"))
                    {
                        // Same sequence for GIF, the last format tried.
                        Stream pngStream = (Stream)data.GetData("GIF");
                        byte[] bytes;

                        long length = pngStream.Length;
                        using (StreamReader reader = new StreamReader(pngStream))
                        {
                            using (MemoryStream ms = new MemoryStream())
                            {

                                while (true)
                                {
                                    byte[] readerByte = new byte[Math.Min(length, 1024)];
                                    length -= 1024;
                                    int ReadNum = pngStream.Read(readerByte, 0, readerByte.Length);
                                    if (ReadNum > 0) ms.Write(readerByte, 0, ReadNum);
                                    if (ReadNum <= 0 || length <= 0)
                                    {
                                        bytes = ms.ToArray();
                                        break;
                                    }
                                }
                            }
                        }

                        using (MemoryStream pngStream1 = new MemoryStream(bytes))
                        {
                            using (System.Drawing.Image drawingPNGStream = System.Drawing.Image.FromStream(pngStream1))
                            {
                                string outputFilepath = Path.Combine(Module.CurrentImagesDirectory, Guid.NewGuid().ToString() + ".bmp");
                                ExtractedFilepaths.Add(outputFilepath);

                                drawingPNGStream.Save(outputFilepath, System.Drawing.Imaging.ImageFormat.Bmp);
                                FromToWordImage ftwimage = owim as FromToWordImage;
                                ftwimage.ImageFilepath = outputFilepath;
                                ExtractedFromToWordImages.Add(ftwimage);
                            }
                        }
                    }
                   }
            }
            catch (Exception ex)
            {
                // Failures in this worker, including COM errors from Select or Copy, are appended
                // to err and do not reach ExtractImages, whose loop continues with the next shape.
                err = err + "Error could not save Shape to File ! " + ex.Message + "\r\n\r\n";
            }
        }
    }
}
