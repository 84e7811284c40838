/*
 * Builds the control that shows the calling card script's description from an RTF file and its
 * source text in a read-only box, putting a message in place of either file that is missing.
 */
using System.Windows.Forms;
using System.IO;


namespace VeSamplerVb {
    public partial class CallingCardUI : System.Windows.Forms.UserControl {
        public CallingCardUI()  {
            // This call is required by the Windows Form Designer.
            this.InitializeComponent();
            // Add any initialization after the InitializeComponent() call
            if (File.Exists("../../CallingCard.rtf")) {
                this.richTextBox1.LoadFile("../../CallingCard.rtf");
            }
            else {
                this.richTextBox1.Text = "Can't locate the file \"CallingCard.rtf\"";
            }
            if (File.Exists("../../CallingCard.vb")) {
                // Both files are looked up relative to the current directory, two levels above it.
                StreamReader sr = new StreamReader("../../CallingCard.vb");
                this.txtCode.Text = sr.ReadToEnd();
                sr.Close();
            }
            else {
                this.txtCode.Text = "Can't locate source file \"CallingCard.vb\"";
            }
        }
    }
}
