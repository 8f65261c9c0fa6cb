using CustomControlLibrary;

namespace iTunesLibrary
{
public class TaskAbort : Task
{
    public TaskAbort(bool _background) : base (SDKTaskCategory.Abort, _background) {
        isFinished = false;
    }
    public override ProgressEventArgs Go()
    {
        // Marked finished before returning, so the abort task never runs twice.
        isFinished = true;
        // Aborted with zero progress and an empty message; the status alone tells the queue to
        // stop.
        return new ProgressEventArgs(TaskProgressStatus.Aborted, 0, "");
    }

    // Event handler for updates in the state of the Task
    override public event TaskProgressHandler TaskProgress;    
}
}
