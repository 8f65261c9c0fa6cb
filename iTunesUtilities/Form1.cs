/*
 * Runs the main window of the toolkit: on load it reads the player's library and fills the theme
 * list, and each button click turns the form's settings into a task and puts it on a queue. A
 * single background thread takes tasks from the queue one by one, under a lock shared with the
 * click handlers. Progress events and each task's final result are passed to the UI thread to
 * update the bar, the status label and the log box.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using CatGen;
using CustomControlLibrary;
using iTunesLibrary;

namespace iTunesUtilities
{
    /// <summary>
    /// Main window: loads the player's library, and runs the catalogue and dead-track tasks one at a
    /// time on a background thread, from a queue. A task that returns Aborted empties the queue.
    /// </summary>
    public partial class Form1 : Form
    {
        /// <summary>
        /// Pending tasks, read and written only under queueLock.
        /// </summary>
        private readonly Queue<iTunesLibrary.Task> taskQueue = new Queue<iTunesLibrary.Task>();
        private readonly object queueLock = new object();
        /// <summary>
        /// Null whenever no worker thread is running; set and cleared only under queueLock, so at
        /// most one runner exists.
        /// </summary>
        private Thread runner = null;
        /// <summary>
        /// The task the runner is executing, kept so that Abort can reach it; null between tasks.
        /// </summary>
        private iTunesLibrary.Task runningTask = null;

        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            try
            {
                // If the library cannot be read, the label shows the error and loading goes on to
                // fill the theme list.
                MusicLibrary.SetMusicLibrary(SDKInterface.ITUNESAPPCLASS.LibraryXMLPath);
                MusicLibrary.ParseXMLLibrary();
                labelLibrary.Text = string.Format("{0} ({1} tracks)", SDKInterface.ITUNESAPPCLASS.LibraryXMLPath, MusicLibrary.AllTracks.Count);
            }
            catch (Exception ex)
            {
                labelLibrary.Text = "Cannot read the library: " + ex.Message;
            }
            foreach (string theme in new GenerateCatalog("iTLT", true, false, false).GetThemes())
            {
                comboTheme.Items.Add(theme);
            }
            // With no themes found, nothing is selected and a catalogue task is given an empty
            // theme name.
            if (comboTheme.Items.Count > 0)
                comboTheme.SelectedIndex = 0;
        }

        private void buttonCatalog_Click(object sender, EventArgs e)
        {
            Enqueue(new TaskCatalog(true, checkLookUpInfo.Checked, checkLocal.Checked, checkWeb.Checked, checkAlbumInfo.Checked, checkCovers.Checked, checkAutoOpen.Checked,
                checkArtistInfo.Checked, checkArtistImage.Checked, checkScriptIndex.Checked, checkTracks.Checked, checkRatings.Checked, checkTrackNumbers.Checked,
                checkOneTrackPerLine.Checked, checkShorterInfo.Checked, checkOptimiseForWeb.Checked, checkAjaxSearches.Checked, textTitle.Text, (string)comboTheme.SelectedItem ?? ""));
        }

        private void buttonDead_Click(object sender, EventArgs e)
        {
            Enqueue(new TaskDead(true));
        }

        private void buttonAbort_Click(object sender, EventArgs e)
        {
            // The running task is signalled first; a TaskAbort is then queued behind it, but if
            // the running task reports Aborted the queue is cleared, and that can drop this
            // TaskAbort too.
            lock (queueLock)
            {
                if (runningTask != null)
                    runningTask.Abort();
            }
            Enqueue(new TaskAbort(true));
        }

        private void Enqueue(iTunesLibrary.Task task)
        {
            // The handler is attached before the task is queued, so its first progress event
            // already reaches the form.
            task.TaskProgress += task_TaskProgress;
            lock (queueLock)
            {
                taskQueue.Enqueue(task);
                // RunQueue sets runner to null under this same lock when the queue is empty, so a
                // task queued at that moment is either taken by the ending thread or starts a new
                // one.
                if (runner == null)
                {
                    runner = new Thread(RunQueue);
                    runner.IsBackground = true;
                    runner.Start();
                }
            }
        }

        private void RunQueue()
        {
            while (true)
            {
                iTunesLibrary.Task task;
                lock (queueLock)
                {
                    if (taskQueue.Count == 0)
                    {
                        runner = null;
                        return;
                    }
                    task = taskQueue.Dequeue();
                    runningTask = task;
                }
                ProgressEventArgs result;
                try
                {
                    // Go runs outside the lock so that clicks can queue tasks or abort while it
                    // works.
                    result = task.Go();
                }
                catch (Exception ex)
                {
                    LogDebug.WriteLine("Task failed: " + ex);
                    // An exception is written to the trace file and turned into a Complete result,
                    // so the loop goes on to the next task.
                    result = new ProgressEventArgs(TaskProgressStatus.Complete, 100, "Failed: " + ex.Message, false, ex.ToString());
                }
                lock (queueLock)
                {
                    runningTask = null;
                    if (result.TaskStatus == TaskProgressStatus.Aborted)
                        taskQueue.Clear();
                }
                // The log box shows the last finished task's results; each "\n" is replaced with
                // the platform line ending so the multiline TextBox breaks lines.
                OnUiThread(delegate { ShowProgress(result); textLog.Text = result.ResultsLog.Replace("\n", Environment.NewLine); });
            }
        }

        private void task_TaskProgress(object sender, ProgressEventArgs e)
        {
            OnUiThread(delegate { ShowProgress(e); });
        }

        private void ShowProgress(ProgressEventArgs e)
        {
            // ProgressBar.Value throws outside its range, so the percentage is clamped to 0..100:
            // 130 becomes 100 and -5 becomes 0.
            progressBar.Value = Math.Max(0, Math.Min(100, e.PercentComplete));
            labelStatus.Text = e.StatusMsg;
        }

        private void OnUiThread(MethodInvoker action)
        {
            // BeginInvoke posts the update without making the worker wait; it is skipped before
            // the window handle exists or after the form is disposed, when BeginInvoke would
            // throw.
            if (IsHandleCreated && !IsDisposed)
                BeginInvoke(action);
        }
    }
}
