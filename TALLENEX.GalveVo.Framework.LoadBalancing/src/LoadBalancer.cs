/*
 * Creates threads for parameterless delegates and keeps every thread it creates in a list, so that
 * it can later report how many of them are still running.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace TALLENEX.GalveVo.Framework.LoadBalancing
{
    public class LoadBalancer
    {
        private int m_threadCount;
        public int ThreadCount
        {
            get
            {
                return this.m_threadCount;
            }
        }
        private List<Thread> m_threadArray = new List<Thread>();

        public LoadBalancer()
        {
            m_threadCount = 1;
        }



        /// <summary>
        /// Returns the thread unstarted, so the caller must call Start; until then
        /// GetManagedThreadCount does not count it.
        /// </summary>
        public Thread NewThread(ThreadingDelegate procToRun)
        {
            Thread newThread = new Thread(new ThreadStart(procToRun));
            m_threadArray.Add(newThread);

            Console.WriteLine("New Thread - ID: {0}", newThread.ManagedThreadId.ToString());

            return newThread;
        }

        public int GetManagedThreadCount()
        {
            int i = 0;
            foreach (Thread oThread in this.m_threadArray)
            {
                if (oThread.IsAlive == true)
                    i++;
            }
            return i;
        }
    }
}
