/*
 * Runs a work function over indices 0 to num-1, either on a pool of background worker threads or
 * inline when m_RunOnThread is off. Each worker waits on its own release semaphore, handles a
 * strided share of indices, then signals a shared finished semaphore. BeginProcess starts a batch.
 * SyncEnd blocks until every worker has signalled and, if a finalize function was given, until
 * worker 0 has run it after all workers finished. The work function, finalize function, target
 * count and flags are static, so every instance shares one set of batch state.
 */
using System.Threading;
using UnityEngine;

public class ThreadManager : MonoBehaviour
{
    public delegate void processFunc(int i, int threadID);
    public delegate void finalizeFunc();

    Thread[] m_Threads;
    ThreadObject[] m_Objects;

    static bool s_ThreadActive;
    static bool s_FinalizeActive;

    /// <summary>
    /// Each worker releases it once per batch, and WaitForAllThreads takes it once per thread.
    /// </summary>
    static Semaphore s_ThreadFinished;
    /// <summary>
    /// Released by worker 0 after finalize runs, so SyncEnd can wait for the finalize step and not
    /// just the work.
    /// </summary>
    static Semaphore s_FinalizeNeeded;

    public static int s_NumThreads = 0;

    static processFunc s_WorkFunc;
    static finalizeFunc s_FinalizeFunc;
    public static int s_Target;
    
    public bool m_RunOnThread;

    public class TimerObj
    {
        public long m_AccumTicks;
        public double m_AvgMillis;
        public int m_NumThreads;
        public string m_Name;
    }

    private class ThreadObject
    {
        public int m_Threadid;
        public int m_Current;
        /// <summary>
        /// The maximum of 1 means one Release lets the worker run exactly one batch.
        /// </summary>
        public Semaphore m_ThreadRelease = new Semaphore(0, 1);
        public bool m_Stop;

        public void ThreadFunc()
        {
            while (true)
            {
                m_ThreadRelease.WaitOne();
                if (m_Stop)
                    return;
                m_Current = m_Threadid;
                // Strided split: with 3 threads and a target of 7, thread 0 does 0, 3 and 6,
                // thread 1 does 1 and 4, and thread 2 does 2 and 5.
                while (m_Current < s_Target)
                {
                    s_WorkFunc(m_Current, m_Threadid);
                    m_Current += s_NumThreads;
                }

                bool needsFinalize = s_FinalizeFunc != null && m_Threadid == 0;

                s_ThreadFinished.Release();

                if (needsFinalize)
                {
                    // Worker 0 takes every finished signal, including its own, and clears
                    // s_ThreadActive, so a later SyncEnd skips its own WaitForAllThreads.
                    WaitForAllThreads();
                    finalizeFunc finalize = s_FinalizeFunc;
                    // Cleared before the call, so a finalize that starts a new batch with its own
                    // finalize leaves the field set, and the release below is then skipped.
                    s_FinalizeFunc = null;
                    finalize();

                    if (s_FinalizeFunc == null)
                        s_FinalizeNeeded.Release();
                }
            }
        }
    }

    void Start()
    {
    }

    /// <summary>
    /// Stops this component's workers, so each OnEnable starts a fresh set without leaving the old
    /// ones waiting.
    /// </summary>
    void OnDisable()
    {
        SyncEnd();
        // The stop flag is set before the release, so the woken worker returns instead of running
        // another batch.
        for (int i = 0; i < m_Objects.Length; ++i)
        {
            m_Objects[i].m_Stop = true;
            m_Objects[i].m_ThreadRelease.Release();
        }
    }

    void OnEnable()
    {
        // Defaults to the processor count minus two, with a floor of two: 8 cores give 6 threads
        // and 2 cores give 2.
        if (s_NumThreads <= 0)
            s_NumThreads = Mathf.Max(2, SystemInfo.processorCount - 2);

        // The maximum count equals the thread count, matching the one release per worker in each
        // batch.
        s_ThreadFinished = new Semaphore(0, s_NumThreads);
        s_FinalizeNeeded = new Semaphore(0, 2);

        m_Threads = new Thread[s_NumThreads];
        m_Objects = new ThreadObject[s_NumThreads];
        
        // Setup threads and initialise them, they wont start doing work until we release the threadrelease semaphore.
        for (int i = 0; i < s_NumThreads; ++i)
        {
            m_Objects[i] = new ThreadObject();
            m_Objects[i].m_Current = i;
            m_Objects[i].m_Threadid = i;
            m_Threads[i] = new Thread(m_Objects[i].ThreadFunc);
            // Background threads do not keep the process alive at quit.
            m_Threads[i].IsBackground = true;
            m_Threads[i].Start();

            while (!m_Threads[i].IsAlive) ;
        }
    }

    void OnApplicationQuit()
    {
        SyncEnd();
    }

    void Update()
    {
    }

    public void Process(processFunc func, int num, finalizeFunc finalize = null)
    {
        BeginProcess(func, num, finalize);
        SyncEnd();
    }

    public void SyncEnd()
    {
        // Finalize is awaited first because worker 0 has already consumed the finished signals
        // when it releases this semaphore.
        if (s_FinalizeActive)
        {
            s_FinalizeNeeded.WaitOne();
            s_FinalizeActive = false;
        }

        if (s_ThreadActive)
        {
            WaitForAllThreads();
        }        
    }

    public static void WaitForAllThreads()
    {
        for (int i = 0; i < s_NumThreads; ++i)
        {
            s_ThreadFinished.WaitOne();
        }
        s_ThreadActive = false;
    }

    public void BeginProcess(processFunc func, int num, finalizeFunc finalize = null)
    {
        if (m_RunOnThread)
        {
            s_FinalizeFunc = finalize;

            if (finalize != null)
                s_FinalizeActive = true;

            // Flags and inputs are set before any worker is released, so workers and SyncEnd see
            // this batch's values.
            s_ThreadActive = true;
            s_WorkFunc = func;
            s_Target = num;
            for (int i = 0; i < s_NumThreads; ++i)
            {
                m_Objects[i].m_ThreadRelease.Release();
            }
        }
        else
        {
            // The inline path runs every index on the calling thread with thread id 0, and then
            // calls finalize directly.
            for (int i = 0; i < num; ++i)
            {
                func(i, 0);
            }

            if (finalize != null)
                finalize();
        }
    }
}
