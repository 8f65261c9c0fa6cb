/*
 * Event payload for reporting task progress; its three constructors cover a percent-and-message
 * update, the start of a named phase, and a report that also carries an effect flag and results
 * log.
 */
using System;

using CustomControlLibrary;

namespace iTunesLibrary {
    public class ProgressEventArgs : EventArgs {
        public TaskProgressStatus TaskStatus;
        public int PercentComplete;
        public string PhaseTitle;
        public string StatusMsg;
        public string ResultsLog;
        public bool Effective;

        /// <summary>
        /// Fields this overload does not take default to "" and false, so handlers need no null
        /// checks on PhaseTitle or ResultsLog.
        /// </summary>
        public ProgressEventArgs(TaskProgressStatus phase, int pc, string msg) {
            this.TaskStatus = phase;
            this.PhaseTitle = "";
            this.PercentComplete = pc;
            this.StatusMsg = msg;
            this.Effective = false;
            this.ResultsLog = "";
        }

        /// <summary>
        /// Starting a phase copies the title into StatusMsg as well and resets PercentComplete to
        /// 0.
        /// </summary>
        public ProgressEventArgs(TaskProgressStatus phase, string phaseTitle) {
            this.TaskStatus = phase;
            this.PhaseTitle = phaseTitle;
            this.PercentComplete = 0;
            this.StatusMsg = phaseTitle;
            this.Effective = false;
            this.ResultsLog = "";
        }

        public ProgressEventArgs(TaskProgressStatus phase, int pc, string msg, bool effective, string resultsLog) {
            this.TaskStatus = phase;
            this.PhaseTitle = "";
            this.PercentComplete = pc;
            this.StatusMsg = msg;
            this.Effective = effective;
            this.ResultsLog = resultsLog;
        }
    }
}
