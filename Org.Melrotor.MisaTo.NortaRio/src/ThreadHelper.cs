using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

namespace Org.Melrotor.MisaTo.NortaRio
{
    /// <summary>
    /// Runs work off the UI thread. The Run* calls that lock wait for the work while the UI
    /// thread keeps its WinForms queue going; NotifyMainLoop hands code from the worker to the
    /// thread that made the helper and waits until it has run.
    /// </summary>
    public class ThreadHelper
    {
        public delegate void THCodeDel();

        private readonly Thread mainThread;
        private readonly Control mainContext;
        private readonly Queue<KeyValuePair<Delegate, ManualResetEvent>> mainQueue = new Queue<KeyValuePair<Delegate, ManualResetEvent>>();
        private bool lockInput = false;

        public ThreadHelper()
        {
            mainThread = Thread.CurrentThread;
            // On a WinForms thread, code is handed to it through a control of its own (Mono's
            // WinForms context posts to the first UI thread of the process, not to this one); on
            // other threads the RunLockForm loop runs it.
            if (SynchronizationContext.Current is WindowsFormsSynchronizationContext)
            {
                mainContext = new Control();
                IntPtr handle = mainContext.Handle; // made here, so the control belongs to this thread
            }
        }

        /// <summary>
        /// Whether keyboard and mouse input is dropped while RunLockForm waits.
        /// </summary>
        public void LockInputEvents(bool lockEvents)
        {
            lockInput = lockEvents;
        }

        /// <summary>
        /// Starts the work and returns at once; the finally code runs on the main thread after it.
        /// </summary>
        public void Run(THCodeDel code, THCodeDel finallyCode = null)
        {
            Thread worker = new Thread(delegate ()
            {
                try
                {
                    code();
                }
                finally
                {
                    if (finallyCode != null)
                        NotifyMainLoop(finallyCode);
                }
            });
            worker.IsBackground = true;
            worker.Start();
        }

        /// <summary>
        /// Runs the work and waits for it, dropping the user's input meanwhile.
        /// </summary>
        public void RunLockInputEvents(THCodeDel code)
        {
            lockInput = true;
            RunLockForm(null, code);
        }

        /// <summary>
        /// Runs the work and waits for it with the form disabled; the form is enabled again only
        /// if it was enabled before. An exception of the work is thrown again here.
        /// </summary>
        public void RunLockForm(Form f, THCodeDel code)
        {
            bool enableForm = f != null && f.Enabled;
            if (enableForm)
                f.Enabled = false;
            InputFilter filter = lockInput ? new InputFilter() : null;
            if (filter != null)
                Application.AddMessageFilter(filter);
            Exception error = null;
            bool done = false;
            Thread worker = new Thread(delegate ()
            {
                try { code(); }
                catch (Exception e) { error = e; }
                finally { done = true; }
            });
            worker.IsBackground = true;
            try
            {
                worker.Start();
                while (!done)
                {
                    runQueue();
                    Application.DoEvents();
                    worker.Join(10);
                }
                runQueue();
            }
            finally
            {
                if (filter != null)
                    Application.RemoveMessageFilter(filter);
                if (enableForm)
                    f.Enabled = true;
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        public void NotifyMainLoop(THCodeDel code)
        {
            NotifyMainLoop((Delegate)code);
        }

        /// <summary>
        /// Runs a parameterless delegate on the main thread and returns once it has run.
        /// </summary>
        public void NotifyMainLoop(Delegate code)
        {
            if (Thread.CurrentThread == mainThread)
            {
                code.DynamicInvoke();
                return;
            }
            using (ManualResetEvent ran = new ManualResetEvent(false))
            {
                lock (mainQueue)
                    mainQueue.Enqueue(new KeyValuePair<Delegate, ManualResetEvent>(code, ran));
                if (mainContext != null)
                    mainContext.BeginInvoke(new MethodInvoker(runQueue));
                ran.WaitOne();
            }
        }

        /// <summary>
        /// Runs the code the next time the main loop is idle.
        /// </summary>
        public static void OnNextLoop(THCodeDel code)
        {
            EventHandler onIdle = null;
            onIdle = delegate
            {
                Application.Idle -= onIdle;
                code();
            };
            Application.Idle += onIdle;
        }

        private void runQueue()
        {
            while (true)
            {
                KeyValuePair<Delegate, ManualResetEvent> item;
                lock (mainQueue)
                {
                    if (mainQueue.Count == 0)
                        return;
                    item = mainQueue.Dequeue();
                }
                try
                {
                    item.Key.DynamicInvoke();
                }
                finally
                {
                    item.Value.Set();
                }
            }
        }

        /// <summary>
        /// Drops keyboard and mouse messages of the thread that made it. Mono's message filters
        /// are the whole process's, run by the thread pumping the message: other threads' windows
        /// keep their input.
        /// </summary>
        private class InputFilter : IMessageFilter
        {
            private readonly Thread owner = Thread.CurrentThread;

            public bool PreFilterMessage(ref Message m)
            {
                return Thread.CurrentThread == owner && ((m.Msg >= 0x100 && m.Msg <= 0x109) || (m.Msg >= 0x200 && m.Msg <= 0x20E) || (m.Msg >= 0xA0 && m.Msg <= 0xAD));
            }
        }
    }
}
