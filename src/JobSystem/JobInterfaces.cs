namespace MelleVel.JobSystem
{
    /// <summary>
    ///     This interface allows a job to be run on a thread for <see cref="WorkerThread"/>.
    /// </summary>
    public interface IJob
    {
        /// <summary>
        ///     If a job is running it can be aborted from the core logic running on the thread.
        /// </summary>
        void Abort();
    }

    /// <summary>
    ///     This interface allows to allow viewing the internal states of JobRunners and Jobs.
    /// </summary>
    public interface IJobSystemViewer
    {
        /// <summary>
        ///     Announces the register of a workerthread.
        /// </summary>
        void JobRunnerRegister(string ThreadID);

        /// <summary>
        ///     Announces the close of a workerthread.
        /// </summary>
        void JobRunnerClosed(string ThreadID);

        /// <summary>
        ///     Announces the register of a job.
        /// </summary>
        void JobRegister(int JobID, string JobTag);

        /// <summary>
        ///     Announces the close of a job.
        /// </summary>
        void JobAborted(int JobID, string JobTag);

        /// <summary>
        ///     Announces the cancelation of a job.
        /// </summary>
        void JobCancelled(string ThreadID, int JobID, string JobTag);

        /// <summary>
        ///     Announces the initialization of a job.
        /// </summary>
        /// <param name="ThreadID"> Thread ID that is running the job.</param>
        /// <param name="JobID"> Job ID</param>
        /// <param name="JobTag"> Optional Tag to differentiate certain jobs.</param>
        void JobStarted(string ThreadID, int JobID, string JobTag);

        /// <summary>
        ///     Announces the completion of a job.
        /// </summary>
        void JobCompleted(string ThreadID, int JobID, string JobTag);
    }
}
