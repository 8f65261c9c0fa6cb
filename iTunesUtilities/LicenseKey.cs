using System;
using System.Windows.Forms;
using MySecurity;

namespace iTunesUtilities
{
    /// <summary>
    /// Takes an e-mail address and licence key. A key is accepted only when it is the one that
    /// Program's start-up check accepts for this machine with the expiry one year on; it is then
    /// stored with the e-mail and that expiry.
    /// </summary>
    public partial class LicenseKey : Form
    {
        public LicenseKey()
        {
            InitializeComponent();
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            string email = textEmail.Text.Trim();
            string key = textKey.Text.Trim();
            if (email == "" || key == "")
            {
                MessageBox.Show("Please enter both your e-mail address and your licence key.", "Licence key", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            string expiry = Program.Expiry.AddYears(1).ToString("ddMMyy");
            if (key != Encryption.Encrypt(email.ToLower() + Program.MachineID, "itlt_" + expiry))
            {
                MessageBox.Show("This licence key is not valid for this e-mail address and machine.", "Licence key", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            Encryption.RegisterEmail(email);
            Encryption.RegisterKey(key);
            Encryption.RegisterExpiry(1, expiry);
            Program.Email = email;
            Program.LicenceKey = key;
            Program.Expiry = Encryption.GetExpiry();
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }
}
