/*
 * Checks how ImageReplace and ImageReplaceFromTo swap pictures in a document made by Docx.Create,
 * by reading it back with Docx.Read and comparing the text. By which group each case changes, '|'
 * splits the text into body, headers and footers, and ';' separates the headers inside one group.
 * Every test passes the same path as source and target, and every new picture is the one named
 * black.
 */
using System;
using System.IO;
using Xunit;

namespace DocumentLogoReplacer.Tests
{
    public class ReplaceTests
    {
        /// <summary>
        /// Picture file used as ToFilepath in every test, so each replaced picture reads back as
        /// "black".
        /// </summary>
        readonly string black = Docx.Picture("black");

        /// <summary>
        /// xUnit builds a new instance per test, so the static frmAbout.lstbufluf is emptied before
        /// each test.
        /// </summary>
        public ReplaceTests()
        {
            frmAbout.lstbufluf.Clear();
        }

        /// <summary>
        /// Builds an ImageReplace; order is a 1-based position, counted from the first picture when
        /// fromStart is true and from the last otherwise.
        /// </summary>
        ImageReplace Replace(ImageReplace.ReplaceTypeEnum replaceType, ImageReplace.ImageTypeEnum imageType, int order, bool fromStart)
        {
            ImageReplace replace = new ImageReplace();
            replace.ReplaceType = replaceType;
            replace.ImageType = imageType;
            replace.FromImageOrder = order;
            replace.FromStart = fromStart;
            replace.ToFilepath = black;
            return replace;
        }

        [Fact]
        public void HeaderInlinePictureFromTheStartIsReplacedInEveryHeader()
        {
            // Position 2 applies inside each header: in "I:green I:blue" it is blue, and in
            // "I:blue I:green" it is green.
            string document = Docx.Create("I:red | I:green I:blue ; I:blue I:green | N:red");
            ImageReplace replace = Replace(ImageReplace.ReplaceTypeEnum.Header, ImageReplace.ImageTypeEnum.InlineShape, 2, true);
            Assert.True(replace.PerformReplace(document, document), replace.err);
            Assert.Equal("I:red | I:green I:black ; I:blue I:black | N:red", Docx.Read(document));
        }

        [Fact]
        public void FooterFloatingPictureFromTheEndIsReplaced()
        {
            string document = Docx.Create("I:red | I:red | N:green N:blue");
            // Counting from the end, position 1 is the last floating picture, N:blue.
            ImageReplace replace = Replace(ImageReplace.ReplaceTypeEnum.Footer, ImageReplace.ImageTypeEnum.Shape, 1, false);
            Assert.True(replace.PerformReplace(document, document), replace.err);
            Assert.Equal("I:red | I:red | N:green N:black", Docx.Read(document));
        }

        [Fact]
        public void NewFloatingPictureTakesTheWrapOfTheReplacedOne()
        {
            string document = Docx.Create("I:red | S:red T:green | I:red");
            ImageReplace replace = Replace(ImageReplace.ReplaceTypeEnum.Header, ImageReplace.ImageTypeEnum.Shape, 1, true);
            Assert.True(replace.PerformReplace(document, document), replace.err);
            Assert.Equal("I:red | S:black T:green | I:red", Docx.Read(document));
        }

        [Fact]
        public void FooterFloatingPictureOneIsReplaced()
        {
            string document = Docx.Create("I:red | I:red | N:green N:blue");
            // The same document as above, but counting from the start picks N:green instead.
            ImageReplace replace = Replace(ImageReplace.ReplaceTypeEnum.Footer, ImageReplace.ImageTypeEnum.Shape, 1, true);
            Assert.True(replace.PerformReplace(document, document), replace.err);
            Assert.Equal("I:red | I:red | N:black N:blue", Docx.Read(document));
        }

        [Fact]
        public void BodyPicturesOfBothKindsAreCountedInOneOrder()
        {
            string document = Docx.Create("I:red N:green I:blue | I:red | I:red");
            // Both kinds share one count: I:red is 1 and N:green is 2, so N:green is replaced.
            ImageReplace replace = Replace(ImageReplace.ReplaceTypeEnum.Body, ImageReplace.ImageTypeEnum.Both, 2, true);
            Assert.True(replace.PerformReplace(document, document), replace.err);
            Assert.Equal("I:red N:black I:blue | I:red | I:red", Docx.Read(document));
        }

        [Fact]
        public void ReplaceOneReplacesThePictureOfItsKindInEachRegion()
        {
            string document = Docx.Create("I:red S:green T:blue | S:red T:blue I:green | S:green T:red I:blue I:red");
            ImageReplaceFromTo replace = new ImageReplaceFromTo();
            replace.ToFilepath = black;
            foreach (FromToWordImage.FromToWordImageTypeEnum kind in new[] { FromToWordImage.FromToWordImageTypeEnum.HeaderInlineShape, FromToWordImage.FromToWordImageTypeEnum.HeaderShape,
                FromToWordImage.FromToWordImageTypeEnum.FooterInlineShape, FromToWordImage.FromToWordImageTypeEnum.FooterShape, FromToWordImage.FromToWordImageTypeEnum.DocumentShape })
            {
                FromToWordImage image = new FromToWordImage();
                image.WordFilepath = document;
                image.FromToWordImageType = kind;
                // Each kind counts only its own pictures in its own region. FooterInlineShape
                // number 2 is the second inline footer picture, I:red. The body inline I:red
                // stays, because no kind in the list targets it.
                image.ShapeNr = kind == FromToWordImage.FromToWordImageTypeEnum.FooterInlineShape ? 2 : 1;
                Assert.True(replace.PerformReplace(image), replace.err);
            }
            Assert.Equal("I:red S:black T:blue | S:black T:blue I:black | S:black T:red I:blue I:black", Docx.Read(document));
        }

        [Fact]
        public void MissingDocumentFailsAndAPositionPastTheLastPictureOnlySaves()
        {
            string missing = Path.Combine(Path.GetTempPath(), "no-such-document.docx");
            // Position 3 with Both; the header below holds only two pictures.
            ImageReplace replace = Replace(ImageReplace.ReplaceTypeEnum.Header, ImageReplace.ImageTypeEnum.Both, 3, true);
            // A missing file makes the call return false, with the path in err.
            Assert.False(replace.PerformReplace(missing, missing));
            Assert.Contains(missing, replace.err);

            string document = Docx.Create("I:red | I:green N:blue | I:red");
            // An old timestamp shows that the file is still saved when nothing matches.
            File.SetLastWriteTimeUtc(document, new DateTime(2000, 1, 1));
            Assert.True(replace.PerformReplace(document, document), replace.err);
            Assert.Equal("I:red | I:green N:blue | I:red", Docx.Read(document));
            Assert.True(File.GetLastWriteTimeUtc(document) > new DateTime(2000, 1, 1));
        }
    }
}
