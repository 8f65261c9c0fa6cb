/*
 * Runs the program end to end: start-up through Program.Main with its trial reminder and expiry
 * check, licence key encryption, the key dialog, the purchase page, and the main window's task
 * buttons. Start-up runs in a new application domain after the licence store file is deleted, so
 * the program reads an empty store. A WinForms timer plays the user by reading and closing
 * whatever windows open. The text it sees returns to the caller through the domain's data. The
 * first start-up test copies the store aside beforehand and afterwards restores it, or deletes it
 * if there was none.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MySecurity;
using Xunit;

namespace iTunesUtilities.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// The licence store file in the common application data folder, which StartOnEmptyStore
        /// deletes.
        /// </summary>
        private static readonly string store = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CustomControlLibrary", "Xgf67LaSsi37.dat");

        /// <summary>
        /// Runs Program.Main in this application domain and answers its windows as a user would:
        /// a reminder is closed, and the main window is closed once it shows. Each window's text
        /// is kept in the domain's "seen" data.
        /// </summary>
        private static void Start()
        {
            string seen = "";
            // The library path comes in as domain data because static fields set in the calling
            // domain are not visible in this one.
            iTunesLibrary.SDKInterface.ITUNESAPPCLASS.LibraryXMLPath = (string)AppDomain.CurrentDomain.GetData("library");
            using (System.Windows.Forms.Timer user = new System.Windows.Forms.Timer())
            {
                // Main is invoked synchronously on this thread, so the timer can tick only while
                // Main is pumping messages for its windows.
                user.Interval = 200;
                user.Tick += delegate
                {
                    // The open forms are copied to an array first, because closing one changes
                    // Application.OpenForms during the loop.
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                    {
                        if (f is NagScreen)
                        {
                            seen += Find<Label>(f, "labelMessage").Text + "\n";
                            Find<Button>(f, "buttonClose").PerformClick();
                        }
                        else if (f is Form1)
                        {
                            seen += "Form1 " + Find<Label>(f, "labelLibrary").Text + "\n";
                            f.Close();
                        }
                    }
                };
                user.Start();
                // Main is not public, so it is found by reflection and given an empty argument
                // array.
                typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new string[0] });
            }
            // Stored as domain data so StartOnEmptyStore can read it from the calling domain after
            // DoCallBack returns.
            AppDomain.CurrentDomain.SetData("seen", seen);
        }

        private static void StartWithTrialExpiredYesterday()
        {
            // Writes this machine's ID and an expiry of yesterday (in ddMMyy form) into the empty
            // store before starting.
            Encryption.RegisterMachineID();
            Encryption.RegisterExpiry(0, DateTime.Now.AddDays(-1).ToString("ddMMyy"));
            Start();
        }

        /// <summary>
        /// A program start on an empty licence store, in a fresh application domain so that the
        /// store is read anew.
        /// </summary>
        private static string StartOnEmptyStore(CrossAppDomainDelegate start, string library)
        {
            File.Delete(store);
            // A new domain with the same setup loads the program's types afresh, so static state
            // from earlier starts cannot hide the empty store. Unloading the domain afterwards
            // discards that state.
            AppDomain domain = AppDomain.CreateDomain("start", null, AppDomain.CurrentDomain.SetupInformation);
            domain.SetData("library", library);
            domain.DoCallBack(start);
            string seen = (string)domain.GetData("seen");
            AppDomain.Unload(domain);
            return seen;
        }

        [Fact]
        public void FirstStartShowsTheTrialReminderThenTheWindowAndAnExpiredTrialStops()
        {
            string folder = TestLibrary.NewFolder();
            string library = TestLibrary.Write(folder, TestLibrary.NewPid(), new[] {
                TestLibrary.Track(TestLibrary.NewPid(), "Start", "Start Artist", "Start Album", TestLibrary.Url(folder + "/start.mp3")) }, "");
            // Any existing store is copied aside so that it can be put back in the finally block.
            string saved = store + ".saved";
            if (File.Exists(store))
                File.Copy(store, saved, true);
            try
            {
                string seen = StartOnEmptyStore(Start, library);
                // An empty store gives a reminder that the trial ends tomorrow, then the main
                // window with the library path and its single track.
                Assert.StartsWith("Reminder - your trial will expire on " + DateTime.Today.AddDays(1).ToShortDateString() + ".", seen);
                Assert.EndsWith("\nForm1 " + library + " (1 tracks)\n", seen);

                seen = StartOnEmptyStore(StartWithTrialExpiredYesterday, library);
                // With yesterday as expiry only the expiry message appears and the main window
                // never opens.
                Assert.Equal("Sorry - your licence expired " + DateTime.Today.AddDays(-1).ToShortDateString() + "\n", seen);
            }
            finally
            {
                if (File.Exists(saved))
                    File.Copy(saved, store, true);
                else
                    File.Delete(store);
                File.Delete(saved);
            }
        }

        [Fact]
        public void KeyMadeForOtherDetailsDoesNotMatch()
        {
            // The same e-mail plus machine ID, with the same second argument, encrypt to the same
            // key twice. Changing the e-mail, the ID or the argument each gives a different key.
            string expected = Encryption.Encrypt("me@example.com" + "12345678", "itlt_" + "010228");
            Assert.Equal(expected, Encryption.Encrypt("me@example.com" + "12345678", "itlt_" + "010228"));
            Assert.NotEqual(expected, Encryption.Encrypt("you@example.com" + "12345678", "itlt_" + "010228"));
            Assert.NotEqual(expected, Encryption.Encrypt("me@example.com" + "87654321", "itlt_" + "010228"));
            Assert.NotEqual(expected, Encryption.Encrypt("me@example.com" + "12345678", "itlt_" + "010229"));
        }

        [Fact]
        public void PurchasePageShowsVersionMachineAndExpiry()
        {
            Program.MachineID = "12345678";
            Program.Expiry = new DateTime(2027, 3, 4);

            Program.PurchaseLicenceKey();

            // PurchaseLicenceKey writes buynow.html to common application data. The page must show
            // the expiry as ddMMyyyy (4 March 2027 gives 04032027) and must not contain
            // "NNNNNNNN".
            string page = File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "buynow.html"));
            Assert.Contains(Program.Version, page);
            Assert.Contains("12345678", page);
            Assert.Contains("04032027", page);
            Assert.DoesNotContain("NNNNNNNN", page);
        }

        private static T Find<T>(Form form, string name) where T : Control
        {
            // Searches child controls at any depth and requires exactly one match for the name.
            return (T)form.Controls.Find(name, true).Single();
        }

        private static void WaitFor(Func<bool> done)
        {
            // Pumps messages every 20 ms until the condition holds or 60 seconds pass, so work
            // that reports through the UI thread can finish.
            Stopwatch sw = Stopwatch.StartNew();
            while (!done() && sw.ElapsedMilliseconds < 60000)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(done());
        }

        [Fact]
        public void KeyDialogRefusesAWrongKeyAndStoresNothing()
        {
            // The stored values are read first, so the end can show that the refused key changed
            // none of them.
            string key = Encryption.GetKey(), email = Encryption.GetEmail(), expiry = Encryption.GetExpiryString();
            using (LicenseKey dialog = new LicenseKey())
            using (System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer())
            {
                dialog.Show();
                Find<TextBox>(dialog, "textEmail").Text = "someone@example.com";
                Find<TextBox>(dialog, "textKey").Text = "00000000-00000000-00000000-0000";
                int messages = 0;
                closer.Interval = 200;
                closer.Tick += delegate
                {
                    // Every window other than the key dialog is counted and closed.
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => !(f is LicenseKey)).ToArray())
                    {
                        messages++;
                        f.Close();
                    }
                };
                closer.Start();

                Find<Button>(dialog, "buttonOK").PerformClick();

                // The count is already 1 when the click returns, so the handler's one window was
                // closed by the timer while the handler waited on it.
                Assert.Equal(1, messages);
                Assert.NotEqual(DialogResult.OK, dialog.DialogResult);
            }
            Assert.Equal(key, Encryption.GetKey());
            Assert.Equal(email, Encryption.GetEmail());
            Assert.Equal(expiry, Encryption.GetExpiryString());
        }

        [Fact]
        public void WindowRunsCatalogueAndDeadTrackTasksFromItsQueue()
        {
            string folder = TestLibrary.NewFolder();
            File.WriteAllText(Path.Combine(folder, "kept.mp3"), "x");
            // The tracks are cleared and the player is pointed at a new file before Form1 is
            // built, so the window loads just these two tracks.
            iTunesLibrary.MusicLibrary.AllTracks.Clear();
            iTunesLibrary.SDKInterface.ITUNESAPPCLASS.LibraryXMLPath = TestLibrary.Write(folder, TestLibrary.NewPid(), new[] {
                TestLibrary.Track(TestLibrary.NewPid(), "Kept", "Window Artist", "Window Album", TestLibrary.Url(folder + "/kept.mp3")),
                TestLibrary.Track(TestLibrary.NewPid(), "Gone", "Window Artist", "Window Album", TestLibrary.Url(folder + "/gone.mp3")) }, "");
            using (Form1 window = new Form1())
            {
                window.Show();
                Assert.Contains("(2 tracks)", Find<Label>(window, "labelLibrary").Text);
                Find<CheckBox>(window, "checkLookUpInfo").Checked = false;
                TextBox log = Find<TextBox>(window, "textLog");

                // Both buttons start work whose result lines reach the log. Each WaitFor pumps
                // messages until its line appears, for up to a minute.
                Find<Button>(window, "buttonCatalog").PerformClick();
                WaitFor(() => log.Text.Contains("Processed 1 albums."));
                Find<Button>(window, "buttonDead").PerformClick();
                WaitFor(() => log.Text.Contains("Removed 1 dead links."));

                Assert.Equal("Removed 1 dead links.", Find<Label>(window, "labelStatus").Text);
                // After the dead-track run the status shows its result and the progress bar stands
                // at 100.
                Assert.Equal(100, Find<ProgressBar>(window, "progressBar").Value);
            }
        }
    }
}
