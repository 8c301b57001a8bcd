using System.IO;

namespace DocumentLogoReplacer
{
    public static class Module
    {
        /// <summary>
        /// The folder that extracted pictures are saved in, under the system temp folder. It is
        /// created when it is asked for.
        /// </summary>
        public static string CurrentImagesDirectory
        {
            get
            {
                string dir = Path.Combine(Path.GetTempPath(), "DocumentLogoReplacer", "Images");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }
}
