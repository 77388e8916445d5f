/*
 * Runs jobs on the .NET thread pool and sends callbacks to the main thread through UniRx's
 * MainThreadDispatcher. StartJob creates a Job, logs its registration and queues ExecuteJob.
 * ExecuteJob processes the job and logs whether it completed or was cancelled. Log messages go to
 * an optional viewer, always on the main thread. ExecuteOnMainThread runs inline when already on
 * the main thread; otherwise it posts the work and blocks until it has run.
 */
using UniRx;
using System;
using System.Collections;
using System.Threading;

namespace MelleVel.JobSystem
{
    public static class JobManager
    {
        private static bool IsInitialized = false;

        public static Thread MainThread { get; private set; }


        public static bool IsExecutable
        {
            get
            {
                return !MainThreadDispatcher.isQuitting;
            }
        }

        #region INITIALIZERS
        /// <summary>
        /// The thread of the first caller is recorded as MainThread. The first StartJob or
        /// ExecuteOnMainThread call must therefore come from Unity's main thread.
        /// </summary>
        private static void Initialize()
        {
            if (IsInitialized)
            {
                return;
            }

            IsInitialized = true;

            MainThread = Thread.CurrentThread;
        }

        private static int mEntityID;
        public static int NewEntityID
        {
            get
            {
                // The counter is incremented before it is returned, giving 1, 2, 3 and so on.
                mEntityID += 1;
                return mEntityID;
            }
        }
        #endregion

        #region PUBLIC RESPONSIBILITIES
        public static IJob StartJob(string Tag, IEnumerator Action)
        {
            Initialize();

            Job Job = new Job(Tag, Action);

            Log(v => v.JobRegister(Job.ID, Job.Tag));

            ThreadPool.QueueUserWorkItem(ExecuteJob, Job);

            return Job;

        }
        #endregion

        #region PRIVATE RESPONSIBILITIES
        private static void ExecuteJob(object State)
        {
            string ThreadID = Thread.CurrentThread.ManagedThreadId.ToString();

            Job Job = State as Job;

            // From a pool thread, each Log call blocks the worker until the main thread has run
            // the viewer callback.
            Log(v => v.JobStarted(ThreadID, Job.ID, Job.Tag));

            bool IsCompleted = Job.Process(ThreadID);

            if (IsCompleted)
            {
                Log(v => v.JobCompleted(ThreadID, Job.ID, Job.Tag));
            }
            else
            {
                Log(v => v.JobCancelled(ThreadID, Job.ID, Job.Tag));
            }
        }
        #endregion

        #region LOGGER RESPONSIBILITIES
        private static IJobSystemViewer Viewer;

        public static void AttachLogger(IJobSystemViewer LogSystemLogger)
        {
            Viewer = LogSystemLogger;
        }

        public static void ReleaseLogger()
        {
            Viewer = null;
        }

        public static void Log(Action<IJobSystemViewer> CallBack)
        {
            ExecuteOnMainThread(() =>
            {
                // The viewer is checked when the callback runs on the main thread. A ReleaseLogger
                // call before then drops the message.
                if (Viewer != null)
                {
                    CallBack(Viewer);
                }
            });
        }
        #endregion

        public static TResponse ExecuteOnMainThread<TResponse>(Func<TResponse> Action)
        {
            Initialize();

            // A null Action returns default(TResponse), for example 0 or null.
            TResponse Response = default(TResponse);

            if (Action != null)
            {
                if (Thread.CurrentThread == MainThread)
                {
                    Response = Action();
                }
                else
                {
                    AutoResetEvent ResetEvent = new AutoResetEvent(false);

                    MainThreadDispatcher.Post((data) =>
                    {
                        // The Func is passed as the dispatcher's state argument and cast back
                        // here.
                        var ActionData = (Func<TResponse>)data;

                        Response = ActionData();

                        ResetEvent.Set();

                    }, Action);

                    // Waits until the main thread has set Response, so the value read below is the
                    // action's result.
                    ResetEvent.WaitOne();
                }
            }

            return Response;
        }

        public static void ExecuteOnMainThread(Action Action)
        {
            Initialize();

            if (Action != null)
            {
                if (Thread.CurrentThread == MainThread)
                {
                    Action();
                }
                else
                {
                    AutoResetEvent ResetEvent = new AutoResetEvent(false);

                    // No state is passed here; the Action is captured by the closure instead.
                    MainThreadDispatcher.Post((_) =>
                    {
                        Action();
                        ResetEvent.Set();

                    }, null);

                    ResetEvent.WaitOne();
                }
            }
        }
    }
}
