namespace DocumentLogoReplacer
{
    /// <summary>
    /// One picture of a Word document: the document, the kind and 1-based number of the picture,
    /// and the file it was extracted to.
    /// </summary>
    public class FromToWordImage
    {
        public enum FromToWordImageTypeEnum
        {
            HeaderInlineShape,
            HeaderShape,
            FooterInlineShape,
            FooterShape,
            DocumentInlineShape,
            DocumentShape,
        }

        public string WordFilepath = "";
        public string ImageFilepath = "";
        public int ShapeNr = -1;
        public FromToWordImageTypeEnum FromToWordImageType = FromToWordImageTypeEnum.HeaderInlineShape;
        public object WordApplication = null;
        public object DocObject = null;
        public object ShapeObject = null;
    }
}
