using System.IO;

namespace CustomControlLibrary
{
    public static class GenericFunctions
    {
        /// <summary>
        /// Whether the folder exists; false when the answer takes longer than the given time, as
        /// with an unreachable network drive.
        /// </summary>
        public static bool DirectoryExistsTimeout(string path, int milliseconds)
        {
            var check = System.Threading.Tasks.Task.Run(() => Directory.Exists(path));
            return check.Wait(milliseconds) && check.Result;
        }
    }

    public class ExistsClass
    {
        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }
    }

    public enum TaskProgressStatus
    {
        Building,
        Executing,
        Complete,
        Aborted
    }
}
