using System.Collections.Generic;
using System.Windows.Forms;

namespace DocumentLogoReplacer
{
    /// <summary>
    /// The program's About box, which holds the licence state.
    /// </summary>
    public class frmAbout : Form
    {
        /// <summary>
        /// The licence holder; empty in an unlicensed copy.
        /// </summary>
        public static string LDT = "";
        /// <summary>
        /// Its Length is how many calls one run of an unlicensed copy gets before the check at
        /// the top of PerformReplace stops it.
        /// </summary>
        public static string[] bufluf = new string[10];
        /// <summary>
        /// One entry for each call of an unlicensed copy in this run.
        /// </summary>
        public static List<string> lstbufluf = new List<string>();
    }
}
