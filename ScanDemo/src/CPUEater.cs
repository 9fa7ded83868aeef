/*
 * Keeps eight background threads spinning on arithmetic to load the processor until told to stop.
 * Run stops any earlier batch, raises the calling thread's priority, sets the shared run flag and
 * starts the workers; each worker loops while that flag stays true. Stop clears the flag, joins
 * every worker, then sets whichever thread calls it back to Normal priority.
 */
namespace ScanDemo
{
    class CpuEater
    {
        const int NumThreads = 8;

        System.Threading.Thread[] m_threads = new System.Threading.Thread[NumThreads];
        bool m_run = false;

        public CpuEater()
        {
        }

        public bool IsRunning
        {
            get { return m_run; }
        }

        public void Run()
        {
            // Stopping first makes a repeated Run join the earlier workers before their array
            // slots are replaced.
            Stop();

            System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Highest;

            m_run = true;
            for (int i = 0; i < m_threads.Length; ++i)
            {
                m_threads[i] = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(StartThread));
                m_threads[i].Priority = System.Threading.ThreadPriority.AboveNormal;
                // The instance is passed as the thread argument because StartThread is static.
                m_threads[i].Start(this);
            }
        }

        public void Stop()
        {
            // Before the first Run the array holds only nulls, so this early return also keeps
            // Join from being called on them.
            if (!m_run)
                return;
            m_run = false;

            foreach (System.Threading.Thread th in m_threads)
            {
                th.Join();
            }

            System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Normal;
        }

        static void StartThread(object thatObj)
        {
            CpuEater that = (CpuEater)thatObj;
            that.DoCpuWork();
        }

        void DoCpuWork()
        {
            double sum = 0;
            // Each pass rereads the shared flag, so clearing it in Stop ends the loop and lets
            // Join return.
            while (m_run)
            {
                System.Random rand = new System.Random();
                int i = rand.Next();
                double d = System.Math.Sqrt(System.Math.Sqrt(i));
                sum += d;
            }
        }
    }
}
