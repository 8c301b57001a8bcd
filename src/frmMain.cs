using System.Windows.Forms;

namespace DocumentLogoReplacer
{
    /// <summary>
    /// The program's main window.
    /// </summary>
    public class frmMain : Form
    {
        /// <summary>
        /// The first document written in this run.
        /// </summary>
        public static string FirstOutputDocument = "";
    }
}
