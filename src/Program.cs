using System;
using System.IO;

namespace DocumentLogoReplacer
{
    /// <summary>
    /// Starts the program's jobs from typed commands.
    /// </summary>
    static class Program
    {
        const string Usage =
            "DocumentLogoReplacer.exe replace <picture> <Header|Footer|Body> <Both|InlineShape|Shape> <position> <start|end> <document> [<document> ...]\n" +
            "DocumentLogoReplacer.exe replace-one <picture> <document> <kind> <number>     (kind: HeaderInlineShape, HeaderShape, FooterInlineShape, FooterShape, DocumentInlineShape, DocumentShape)\n" +
            "DocumentLogoReplacer.exe extract <document> [<document> ...]";

        [STAThread]
        static void Main(string[] args)
        {
            string command = args.Length > 0 ? args[0].ToLowerInvariant() : "";
            bool ok;
            try
            {
                if (command == "replace" && args.Length >= 7) ok = Replace(args);
                else if (command == "replace-one" && args.Length == 5) ok = ReplaceOne(args);
                else if (command == "extract" && args.Length >= 2) ok = Extract(args);
                else throw new ArgumentException(command);
            }
            catch (Exception ex) when (ex is ArgumentException || ex is FormatException || ex is OverflowException)
            {
                Console.WriteLine(Usage);
                ok = false;
            }
            Environment.ExitCode = ok ? 0 : 1;
        }

        static bool Replace(string[] args)
        {
            ImageReplace replace = new ImageReplace();
            replace.ToFilepath = Path.GetFullPath(args[1]);
            replace.ReplaceType = Parse<ImageReplace.ReplaceTypeEnum>(args[2]);
            replace.ImageType = Parse<ImageReplace.ImageTypeEnum>(args[3]);
            replace.FromImageOrder = int.Parse(args[4]);
            string from = args[5].ToLowerInvariant();
            if (from != "start" && from != "end") throw new ArgumentException(args[5]);
            replace.FromStart = from == "start";
            bool ok = true;
            for (int i = 6; i < args.Length; i++)
            {
                string document = Path.GetFullPath(args[i]);
                ok &= Report(document, replace.PerformReplace(document, document), replace.err);
            }
            return ok;
        }

        static bool ReplaceOne(string[] args)
        {
            ImageReplaceFromTo replace = new ImageReplaceFromTo();
            replace.ToFilepath = Path.GetFullPath(args[1]);
            replace.FromStart = true;
            FromToWordImage image = new FromToWordImage();
            image.WordFilepath = Path.GetFullPath(args[2]);
            image.FromToWordImageType = Parse<FromToWordImage.FromToWordImageTypeEnum>(args[3]);
            image.ShapeNr = int.Parse(args[4]);
            return Report(image.WordFilepath, replace.PerformReplace(image), replace.err);
        }

        static bool Extract(string[] args)
        {
            WordImageExtractor extractor = new WordImageExtractor();
            bool ok = true;
            string err = "";
            for (int i = 1; i < args.Length; i++)
            {
                ok &= extractor.ExtractImages(Path.GetFullPath(args[i]));
                err += extractor.err;
            }
            foreach (FromToWordImage image in extractor.ExtractedFromToWordImages)
            {
                Console.WriteLine(image.FromToWordImageType + " " + image.ShapeNr + " " + image.ImageFilepath + " " + image.WordFilepath);
            }
            if (err != "") Console.WriteLine(err);
            return ok;
        }

        static bool Report(string document, bool ok, string err)
        {
            Console.WriteLine(ok ? document + " : OK" : err);
            return ok;
        }

        static T Parse<T>(string text)
        {
            T value = (T)Enum.Parse(typeof(T), text, true);
            if (!Enum.IsDefined(typeof(T), value)) throw new ArgumentException(text);
            return value;
        }
    }
}
