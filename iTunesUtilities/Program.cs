/*
 * Starts the program by handling command-line switches, migrating settings and then deciding
 * whether the main window may open. A "/u=" argument only launches an uninstall and exits, while
 * "debug" turns on file logging before normal start-up continues. Licence state is read through
 * Encryption into the static fields, then checked in order: expiry and trial reminders, key
 * validity for non-trial use, an embedded banned list, and an occasional online banned-list and
 * version check. Each check can clear Licenced or route the user to PurchaseLicenceKey or
 * EnterLicenceKey, and Form1 runs only if Licenced is still true at the end.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using CustomControlLibrary;
using MySecurity;
using iTunesUtilities.Properties;

namespace iTunesUtilities
{
	static class Program
	{
		/// <summary>
		/// Compared as text against the downloaded version string and substituted into the purchase
		/// page in place of "x.xx".
		/// </summary>
		public static string Version = "1.0.01";
		/// <summary>
		/// MinValue stays here when no expiry could be read, which sends Main to the "cannot read a
		/// valid licence" nag.
		/// </summary>
		public static DateTime Expiry = DateTime.MinValue;
		public static bool TrialMode = false;
		/// <summary>
		/// Set true before the licence checks; any failed check clears it, and EnterLicenceKey can
		/// set it back after a successful key entry.
		/// </summary>
		public static bool Licenced = false;
		public static string LicenceKey;
		public static string MachineID;
		public static string Email;
		/// <summary>
		/// Receives the embedded list text; entries are matched as "|email|", so each address must
		/// be wrapped in pipes.
		/// </summary>
		public static string bannedList = "";
        /// <summary>
        /// Captured once when the class initialises, so every expiry comparison in Main uses the
        /// same instant.
        /// </summary>
        public static DateTime Now = DateTime.Now;

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] argv)
		{
            // process command line
            if (argv.Length > 0 && argv[0].ToLower().StartsWith("/u="))
            {
                // Takes the text after the first '=', e.g. "/u={ABC}" gives "{ABC}"; anything
                // after a second '=' is dropped.
                string productID = argv[0].Split('=')[1];
                string sysDir = Environment.GetFolderPath(Environment.SpecialFolder.System);
                // msiexec's /x removes the product identified by productID, and /qr shows reduced
                // UI.
                ProcessStartInfo psi = new ProcessStartInfo(sysDir + @"\msiexec.exe", "/x " + productID + " /qr");
                Process.Start(psi);
                // Returns before any settings or licence work, so no window opens.
                return;
            }
            if (argv.Length > 0 && argv[0].ToLower() == "debug")
            {
                try
                {
                    // enable debug logging
                    string appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    string logFile = Path.Combine(appDataDir, "LibraryAssistant.log");
                    // If the shared log cannot be opened, a per-user file name is tried instead;
                    // any failure there is swallowed by the outer catch.
                    try
                    {
                        LogDebug.TraceFileOn(logFile, false);
                    }
                    catch (Exception)
                    {
                        logFile = Path.Combine(appDataDir, String.Format("LibraryAssistant_{0}.log", Environment.UserName));
                        LogDebug.TraceFileOn(logFile, false);
                    }
                    LogDebug.WriteLine("Version " +  Program.Version);
                    LogDebug.WriteLine("Started " + Now.ToLongDateString() + ' '  + DateTime.Now.ToLongTimeString());
                    // Opens the data folder in the shell so the log file is easy to find.
                    Process.Start(appDataDir);
                }
                catch
                {
                }
            }
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			try
			{
                LogDebug.WriteLine("Check for Upgrade");
				// The flag is cleared and saved after Upgrade, so settings from the previous
				// version are copied only once.
				if (Settings.Default.UpgradeSettings)
				{
                    LogDebug.WriteLine("* Upgrade settings");
					Settings.Default.Upgrade();
					Settings.Default.UpgradeSettings = false;
					Settings.Default.Save();
				}
			}
			catch (Exception ex)
			{
                LogDebug.WriteLine("Exception in upgrading settings " + ex.Message);
                MessageBox.Show("There has been a problem in migrating your settings to the new version (as detailed below). You may find you have to configure your options again - apologies for the inconvenience.\n\n" + ex.Message, "Upgrade alert", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
            LogDebug.WriteLine("Licencing");
            Licenced = true;
			MachineID = Encryption.GetMachineID();
			// An empty ID is treated as a first run: an ID is registered with an expiry one day
			// ahead in ddMMyy form, then read back.
			if (MachineID == "")
			{
				Encryption.RegisterMachineID();
				Encryption.RegisterExpiry(0, DateTime.Now.AddDays(1).ToString("ddMMyy"));
				MachineID = Encryption.GetMachineID();
			}
            LogDebug.WriteLine("Machine ID: " + MachineID);
			Email = Encryption.GetEmail();
		    // Masks all but the first two characters, e.g. "abcdef@x" becomes "ab******"; four or
		    // fewer characters are logged unmasked.
		    if (Email.Length > 4)
                LogDebug.WriteLine("Email: " + Email.Substring(0, 2) + new String('*', Email.Length-2));
		    else
                LogDebug.WriteLine("Email: " + Email);

		    Expiry = Encryption.GetExpiry();
            LogDebug.WriteLine("Expiry: " + Expiry.ToLongDateString());
			LicenceKey = Encryption.GetKey();
			TrialMode = Encryption.GetTrialMode();
            if (TrialMode)
                LogDebug.WriteLine("Trial Mode");
            else
                LogDebug.WriteLine("Licenced Mode");

		    // Runs the counter hit on a worker thread so start-up does not wait for the network.
		    if (TrialMode)
		    {
                try
                {
                    System.ComponentModel.BackgroundWorker bw = new System.ComponentModel.BackgroundWorker();
                    bw.DoWork += new System.ComponentModel.DoWorkEventHandler(flagCounter_DoWork);
                    bw.RunWorkerAsync();
                }
                catch
                {
                }
		    }
		    // Abort means "carry on"; only OK ends Main early. The reminder branches turn OK into
		    // Abort so that dismissing a reminder still continues.
		    DialogResult res = DialogResult.Abort;
			// Branches are tried in order, unreadable, expired, trial within 14 days, then any
			// licence within 7 days. E.g. a trial expiring in 10 days hits the third branch, and a
			// paid licence expiring in 10 days shows nothing.
			if (String.IsNullOrEmpty(MachineID) || Expiry == DateTime.MinValue)
			{
				NagScreen nag = new NagScreen(true, "Cannot read a valid licence expiry. Please try re-installing application or purchasing an official licence.");
				res = nag.ShowDialog();
				Licenced = false;
			}
			else if (Now > Expiry)
			{
				NagScreen nag = new NagScreen(true, "Sorry - your licence expired " + Expiry.ToShortDateString());
				res = nag.ShowDialog();
				Licenced = false;
			}
			else if (TrialMode && Now > Expiry.AddDays(-14))
			{
				NagScreen nag = new NagScreen(true, "Reminder - your trial will expire on " + Expiry.ToShortDateString() + ". You can purchase a licence at any time in the trial period to extend the expiry by a further year.");
				res = nag.ShowDialog();
				if (res == DialogResult.OK)
					res = DialogResult.Abort;
			}
			else if (Now > Expiry.AddDays(-7))
			{
				NagScreen nag = new NagScreen(false, "Reminder - your licence will expire on " + Expiry.ToShortDateString() + ". You can purchase a licence at any time to extend it by a further year.");
				res = nag.ShowDialog();
				if (res == DialogResult.OK)
					res = DialogResult.Abort;
			}
			// Retry opens the purchase page, Yes opens key entry and OK exits; any other result
			// falls through to the checks below.
			if (res == DialogResult.Retry)
			{
				PurchaseLicenceKey();
			}
			else if (res == DialogResult.Yes)
			{
				EnterLicenceKey();
			}
			else if (res == DialogResult.OK)
			{
				return;
			}

			// Also runs after a successful EnterLicenceKey, because that clears TrialMode.
			if (!TrialMode)
			{
				// check name/key is correct
                LogDebug.WriteLine("Get Licence Key");
				bool keyValid = false;
				try
				{
					string cryptedString = Encryption.GetExpiryString();
					Email = Encryption.GetEmail();
                    // Unlike the earlier logging there is no length guard, so an address shorter
                    // than two characters throws here and the catch marks the key invalid.
                    LogDebug.WriteLine("Email: " + Email.Substring(0, 2) + new String('*', Email.Length - 2));
					LicenceKey = Encryption.GetKey();
                    LogDebug.WriteLine("Key=" + LicenceKey.Substring(0, 2) + new String('*', LicenceKey.Length - 2));
					// The expected key is Encrypt of the lower-cased email joined to MachineID,
					// with "itlt_" plus the stored expiry string as the second argument.
					string nameKey = Encryption.Encrypt(Email.ToLower() + MachineID, "itlt_" + cryptedString);
					keyValid = (LicenceKey == nameKey);
				}
				catch (Exception ex)
				{
					LogDebug.WriteLine("Exception in checking licence key " + ex.Message);
					keyValid = false;
				}
				// After this, Licenced becomes true again only if EnterLicenceKey returns OK.
				if (!keyValid)
				{
					Licenced = false;
					NagScreen nag = new NagScreen(false, "Invalid licence key.");
					res = nag.ShowDialog();
					if (res == DialogResult.Retry)
					{
						PurchaseLicenceKey();
					}
					else if (res == DialogResult.Yes)
					{
						EnterLicenceKey();
					}
				}
			}
            if (Licenced)
            {
                // offline check if banned
                try
                {
                    Assembly a = Assembly.GetExecutingAssembly();
                    // Builds "AlbumBrowser.html.vbl_itlt.txt", the manifest name of the embedded
                    // list.
                    string resourceName = String.Format("{0}.{1}.{2}", "AlbumBrowser", "html", "vbl_itlt.txt");
                    using (Stream s = a.GetManifestResourceStream(resourceName))
                    {
                        using (StreamReader sr = new StreamReader(s))
                        {
                            bannedList += sr.ReadToEnd();
                        }
                    }
                    if ((bannedList != "") && (Email.Trim() != "") && (bannedList.ToLower().Contains("|" + Email.ToLower().Trim() + "|")))
                    {
                        LogDebug.WriteLine("Banned email address (offline check): " + Email);
                        Licenced = false;
                        NagScreen nag = new NagScreen(true, "This email address is blacklisted.");
                        res = nag.ShowDialog();
                        if (res == DialogResult.Retry)
                        {
                            PurchaseLicenceKey();
                        }
                        else if (res == DialogResult.Yes)
                        {
                            EnterLicenceKey();
                        }
                    }
                }
                catch
                {
                }
            }
			if (Licenced && Email.Trim() != "")
			{
				// banned email address?
				try
				{
                    // Next(7) returns 0 to 6, so the online check runs on about one start in
                    // seven.
                    Random r = new Random(DateTime.Now.Millisecond);
                    if (r.Next(7) == 2)
                    {
                        string file = "";
                        string s = WebStuff.GetWebContent("http://tooldev.example/vbl_itlt.txt", out file);
                        if ((s != "") && (s.ToLower().Contains("|" + Email.ToLower().Trim() + "|")))
                        {
                            LogDebug.WriteLine("Banned email address (online check): " + Email);
                            Licenced = false;
                            NagScreen nag = new NagScreen(true, "This email address is blacklisted.");
                            res = nag.ShowDialog();
                            if (res == DialogResult.Retry)
                            {
                                PurchaseLicenceKey();
                            }
                            else if (res == DialogResult.Yes)
                            {
                                EnterLicenceKey();
                            }
                        }
                        // or is there a new version
                        if (s != "")
                        {
                            string newVer = s.Split('|')[1];
                            // String comparison, not numeric: ordering follows characters, e.g.
                            // "1.0.01" sorts before "1.0.02".
                            if ((!String.IsNullOrEmpty(newVer)) && (Version.CompareTo(newVer) < 0))
                            {
                                DialogResult prompt = MessageBox.Show("A new version (" + newVer + ") of Library Toolkit is now available.\n\nDo you want to go to the download page ?", "Upgrade Advice", MessageBoxButtons.YesNo, MessageBoxIcon.Information);
                                if (prompt == DialogResult.Yes)
                                {
                                    Process.Start("http://tooldev.example/itlt.html");
                                }
                            }
                        }
                    }
				}
				catch
				{
				}
			}
			// Reached with Licenced true only if every check above passed or a key entry
			// succeeded.
			if (Licenced)
			{
				Application.Run(new Form1());
			}
		}

        /// <summary>
        /// Only registers a hit: the response stream is opened and closed without being read.
        /// </summary>
        private static void flagCounter_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // add a hit to my flag counter
            string URL = "http://s10.flagcounter.com/count/YOUR_COUNTER_ID/bg=FFFFFF/txt=000000/border=CCCCCC/columns=1/maxflags=1/viewers=3/labels=0/pageviews=0/";
            System.Net.WebClient wc = new System.Net.WebClient();
            Stream strTrash = wc.OpenRead(URL);
            strTrash.Close();
        }

        /// <summary>
        /// Fills the buy-page template by replacing its placeholders; the "ddMMyy" token receives
        /// an eight-digit ddMMyyyy date. The page is written to the common data folder and opened
        /// as a file URL with spaces encoded as %20.
        /// </summary>
        public static void PurchaseLicenceKey()
        {
            LogDebug.WriteLine("PurchaseLicenceKey:");
            string buyFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "buynow.html");
            StreamWriter outfile = null;
            try
            {
                outfile = new StreamWriter(buyFile);

                outfile.WriteLine(Resources.buynow.Replace("x.xx", Program.Version).Replace("NNNNNNNN", Program.MachineID).Replace("ddMMyy", Program.Expiry.ToString("ddMMyyyy")));
                outfile.Close();
                Process.Start("file:///" + buyFile.Replace(" ", "%20"));
            }
            catch (Exception)
            {
            }
            finally
            {
                // Also closes the writer when an exception skipped the Close above; calling Close
                // again on an already closed StreamWriter does nothing.
                if (outfile != null)
                    outfile.Close();
            }
        }

        /// <summary>
        /// State changes only on OK; clearing TrialMode makes Main's non-trial key check run next.
        /// </summary>
        public static void EnterLicenceKey()
        {
            LicenseKey frmLicenseKey = new LicenseKey();
            DialogResult res = frmLicenseKey.ShowDialog();
            if (res == DialogResult.OK)
            {
                // successful
                Program.TrialMode = false;
                Program.Licenced = true;
            }
        }
	}
}
