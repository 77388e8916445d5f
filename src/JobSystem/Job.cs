/*
 * Wraps an enumerator as work that JobManager runs on a pool thread. Process steps the enumerator
 * to its end, stopping early on Abort or when the app is quitting. It returns true only if the
 * enumerator is fully run.
 */
using UnityEngine;
using UniRx;
using System.Collections;

namespace MelleVel.JobSystem
{
    public class Job : IJob
    {
        //INITIALIZERS
        public Job(string JobTag, IEnumerator Enumerator)
        {
            Tag = JobTag;
            // IDs come from JobManager's shared counter, so they start at 1.
            ID = JobManager.NewEntityID;
            this.Enumerator = Enumerator;

        }
        public int ID { get; set; }
        public string Tag { get; set; }
        public bool IsAbort { get; set; }
        protected IEnumerator Enumerator { get; set; }

        public void Abort()
        {
            IsAbort = true;
        }

        public bool Process(string JobRunnerID)
        {
            try
            {
                if (!JobManager.IsExecutable || IsAbort) { return false; }
                // All steps run back to back on the calling thread. Abort is checked only between
                // steps, so a step in progress finishes first.
                while (Enumerator.MoveNext())
                {
                    if (!JobManager.IsExecutable || IsAbort) { return false; }
                }
                return true;
            }
            catch { };
            // An exception from any step also lands here, so a failing job is logged the same way
            // as a cancelled one.
            return false;
        }
    }
}
