/*
 * Wraps a BackgroundWorker so work runs on a pool thread while progress and completion callbacks
 * run on the thread that started it, when that thread has a WinForms synchronization context. Work
 * comes either from the start delegate given to a constructor or from a Delegate and arguments
 * passed to Run. Completion goes to the end delegate, or else to the finish delegate set by
 * SetCallbackFinish. From inside the work, Notify and NotifyLock route a call to the starting
 * thread through ReportProgress, and NotifyLock also waits on a semaphore until that call has run.
 * RunAndLockForm disables a form and pumps messages itself until completion clears inModalWait.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

namespace Org.Melrotor.MisaTo.API_verificacion.NortaRioExp
{
    public class MyBackgroundWorker2
    {
        private BackgroundWorker backWork;

        public delegate void MyBackStartDelegate(MyBackgroundWorker2 my);
        public delegate void MyBackEndDelegate(MyBackgroundWorker2 my);


        /// <summary>
        /// MyParent is the thread that ran the constructor. Run copies its culture settings to the
        /// worker thread so formatting and resource lookups match.
        /// </summary>
        Thread MySelf;
        Thread MyParent;

        MyBackStartDelegate StartRef;
        MyBackEndDelegate EndRef;

        /// <summary>
        /// Starts at zero with a maximum of one, so NotifyLock's WaitOne blocks until
        /// ReportProgress_cb releases it after running the callback.
        /// </summary>
        Semaphore mylock;
        /// <summary>
        /// When true, RunAndLockForm dispatches only paint and timer messages. The DoWork handler
        /// and every progress callback reset it to false.
        /// </summary>
        public bool ignoreMSG = false;

        /// <summary>
        /// DoWork handler, running on the pool thread; the start delegate takes precedence over the
        /// delegate given to Run. An exception from the Run delegate shows its message and ends the
        /// process with code 0. One from StartRef instead reaches RunWorkerCompleted_cb as
        /// args.Error.
        /// </summary>
        private void Run(object t, DoWorkEventArgs args)
        {
            MySelf = Thread.CurrentThread;
            MySelf.CurrentCulture = MyParent.CurrentCulture;
            MySelf.CurrentUICulture = MyParent.CurrentUICulture;
            
            if (StartRef != null)
            {
                StartRef(this);
            }
            else
            {
                try
                {
                    delegate_entry.DynamicInvoke(args_entry);
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                    System.Environment.Exit(0);
                }
            }
            ignoreMSG = false;
            
        }

        Delegate delegate_finish;
        object[] finish_params;
        public void SetCallbackFinish(Delegate delegate_finish )
        {
            this.delegate_finish = delegate_finish;
        }

        public void SetReturnParams(params object[] finish_params)
        {
            this.finish_params = finish_params;
        }

        /// <summary>
        /// Runs on the starting thread after the work ends, and the order of checks matters. An
        /// error ends the process. A modal wait only clears inModalWait, which stops
        /// RunAndLockForm's loop, and skips both end callbacks. Otherwise EndRef wins over
        /// delegate_finish.
        /// </summary>
        private void RunWorkerCompleted_cb(object t, RunWorkerCompletedEventArgs args)
        {
            if (args.Error != null)
            {
                MessageBox.Show(args.Error.Message);
                System.Environment.Exit(0);
            }
            if (inModalWait)
            {
                inModalWait = false;
                return;
            }
            if (EndRef != null)
            {
                EndRef(this);
                return;
            }

            if (delegate_finish != null)
                delegate_finish.DynamicInvoke(finish_params);

        }

        /// <summary>
        /// UserState is the three-element array built by Notify or NotifyLock: the delegate, its
        /// arguments, and whether a waiting worker must be released. The release still happens
        /// after a callback that threw, because that exception is caught first.
        /// </summary>
        private void ReportProgress_cb(object t, ProgressChangedEventArgs args)
        {
            ignoreMSG = false;
            object[] state = (object[])args.UserState;
            try
            {
                ((Delegate)state[0]).DynamicInvoke((object[])state[1]);
            }
            catch (Exception e)
            {
                MessageBox.Show("Error en hebra " + e.StackTrace);
            }
            if ((bool)state[2])
            {
                this.releaseLock = false;
                mylock.Release(1);
            }

        }


        Delegate delegate_entry;
        object[] args_entry;
        /// <summary>
        /// The arguments are kept for the DoWork handler. Calling this while the worker is still
        /// busy makes RunWorkerAsync throw InvalidOperationException.
        /// </summary>
        public void Run(Delegate delegate_entry, params object[] args_entry)
        {
            inModalWait = false;
            this.args_entry = args_entry;
            this.delegate_entry = delegate_entry;
            
            
            
            backWork.RunWorkerAsync();
        }

        /// <summary>
        /// Starts only when a start delegate was given; without one the call does nothing.
        /// </summary>
        public void Run()
        {
            inModalWait = false;
           




            if (StartRef != null)
            {
                backWork.RunWorkerAsync();
            }
        }
        bool inModalWait;

        /// <summary>
        /// Blocks the caller, normally the UI thread, while keeping its windows responsive. The
        /// form is disabled, the work starts, and messages are fetched and dispatched here until
        /// RunWorkerCompleted_cb clears inModalWait. Completion itself arrives through the message
        /// queue, which is why the loop must keep dispatching. The form is re-enabled only if it
        /// was enabled before.
        /// </summary>
        public void RunAndLockForm(Form f)
        {
            this.inModalWait = true;          
            bool was_enabled = false;

            WinCalls.NativeMessage mess = new WinCalls.NativeMessage();
            if (f !=null)
            {
                if (f.Enabled)
                {
                    was_enabled = true;
                    f.Enabled = false;
                }
            }

            backWork.RunWorkerAsync();

            while (this.inModalWait)
            {
                // A result of -1 is skipped, and any other value not above zero leaves the loop,
                // so the form is still re-enabled.
                int h = WinCalls.GetMessage(out mess, IntPtr.Zero, 0, 0);
                if (h == -1)
                {
                    continue;
                }
                if (h <= 0)
                {
                    break;
                }
                // While ignoreMSG is set, input and other messages are read and dropped, and
                // WM_QUIT ends the wait.
                if (ignoreMSG)
                {
                    if (mess.msg == WinCalls.WM_QUIT)
                    {
                        break;
                    }
                    if ((mess.msg == WinCalls.WM_PAINT) || (mess.msg == WinCalls.WM_TIMER))
                    {
                        WinCalls.TranslateMessage(ref mess);
                        WinCalls.DispatchMessage(ref mess);
                    }
                }
                else
                {
                    try
                    {
                        WinCalls.TranslateMessage(ref mess);
                        WinCalls.DispatchMessage(ref mess);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("PROBLEMA EXTRAÑO EN MESSAGE." + e.Message);
                    }
                }
              
            }
            if (f != null)
               if (was_enabled)
                    f.Enabled = true;
            
        }


        private void Setup_MyBackgroundWorker2()
        {
            MyParent = Thread.CurrentThread;

            backWork = new BackgroundWorker();
            backWork.DoWork += new DoWorkEventHandler(Run);
            backWork.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_cb);            
            backWork.ProgressChanged += new ProgressChangedEventHandler(ReportProgress_cb);
            backWork.WorkerSupportsCancellation = true;
            backWork.WorkerReportsProgress = true;
            mylock = new Semaphore(0, 1);
        }
        public MyBackgroundWorker2(MyBackStartDelegate dowork, MyBackEndDelegate runwork)
        {
            Setup_MyBackgroundWorker2();
            StartRef = dowork;
            EndRef = runwork;
        }

        public MyBackgroundWorker2(MyBackStartDelegate dowork)
        {
            Setup_MyBackgroundWorker2();     
            StartRef = dowork;
        }

        public MyBackgroundWorker2()
        {
            Setup_MyBackgroundWorker2();
        }

        Delegate callback_delegate;
        object[] callback_params;
        bool releaseLock;
        /// <summary>
        /// The callback is queued to the starting thread and the worker continues at once. The flag
        /// is false, so ReportProgress_cb leaves the semaphore alone.
        /// </summary>
        public void Notify(Delegate callback_delegate, params object[] callback_params)
        {
            this.callback_delegate = callback_delegate;
            this.callback_params = callback_params;
            this.releaseLock = false;
            backWork.ReportProgress(0, new object[] { callback_delegate, callback_params, false });
        }

        /// <summary>
        /// Waits until the starting thread has run the callback. Call it only from the work thread,
        /// because on the starting thread WaitOne would block the very loop that has to run the
        /// callback.
        /// </summary>
        public void NotifyLock(Delegate callback_delegate, params object[] callback_params)
        {
            this.callback_delegate = callback_delegate;
            this.callback_params = callback_params;
            this.releaseLock = true;
            backWork.ReportProgress(0, new object[] { callback_delegate, callback_params, true });
            mylock.WaitOne();
        }
    }

}
