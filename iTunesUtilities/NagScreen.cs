using System.Windows.Forms;

namespace iTunesUtilities
{
    /// <summary>
    /// Licence reminder. Its answer tells Program what to do next: Retry = purchase a licence,
    /// Yes = enter a licence key, OK = close.
    /// </summary>
    public partial class NagScreen : Form
    {
        public NagScreen(bool unlicensed, string message)
        {
            InitializeComponent();
            this.Text = unlicensed ? "No valid licence" : "Licence";
            this.labelMessage.Text = message;
        }
    }
}
