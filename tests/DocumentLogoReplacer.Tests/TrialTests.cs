/*
 * Checks ImageReplace against the length of frmAbout.bufluf, using a file that is not a document.
 * Each call before the last returns false and names the file in err. The last call returns true
 * and leaves the file unchanged.
 */
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DocumentLogoReplacer.Tests
{
    public class TrialTests
    {
        public TrialTests()
        {
            frmAbout.lstbufluf.Clear();
        }

        [Fact]
        public void UnlicensedCopyStopsAtTheLastCall()
        {
            string document = Path.GetTempFileName();
            File.WriteAllText(document, "not a document");
            ImageReplace replace = new ImageReplace();
            // If bufluf.Length is 4, calls 1 to 3 fail and call 4 returns true.
            for (int call = 1; call < frmAbout.bufluf.Length; call++)
            {
                Assert.False(replace.PerformReplace(document, document));
                Assert.Contains(document, replace.err);
            }
            Assert.True(replace.PerformReplace(document, document));
            Assert.Equal("not a document", File.ReadAllText(document));
        }
    }
}
