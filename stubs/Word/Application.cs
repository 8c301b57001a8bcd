// Stand-in for Word's automation objects: the application, its documents and its selection. It
// edits .docx files through DocumentFormat.OpenXml, so that the program's jobs run where Word is
// not. It is no Word: it knows only the members that the program calls.
using System;
using System.IO;
using System.Runtime.InteropServices;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Word
{
    [ProgId("Word.Application")]
    public class Application
    {
        internal static Application Current;
        private readonly Selection selection = new Selection();

        public Application()
        {
            Current = this;
        }

        public Documents Documents
        {
            get { return new Documents(); }
        }

        public Selection Selection
        {
            get { return selection; }
        }
    }

    public class Documents
    {
        /// <summary>
        /// Reads the file into memory for editing; it becomes the active document.
        /// </summary>
        public Document Open(object FileName)
        {
            return new Document(Convert.ToString(FileName));
        }
    }

    /// <summary>
    /// The selected picture. Start is its place in its story's text.
    /// </summary>
    public class Selection
    {
        internal Story Story;
        internal W.Drawing Drawing;
        internal int End;

        public int Start
        {
            get { return Drawing == null ? End : Story.Position(Drawing); }
        }

        internal void Select(Story story, W.Drawing drawing)
        {
            Story = story;
            Drawing = drawing;
            End = Start + 1;
        }

        public void MoveEnd()
        {
            End++;
        }

        public void Copy()
        {
            if (Drawing == null) return;
            using (Stream stream = Story.Image(Drawing).GetStream())
            {
                System.Windows.Forms.Clipboard.SetImage(System.Drawing.Image.FromStream(stream));
            }
        }

        public void Delete()
        {
            if (Drawing == null) return;
            Story.Remove(Drawing);
            Drawing = null;
        }
    }
}
