/*
 * Wraps BackgroundWorker so callers pass plain delegates: the start delegate runs from DoWork on
 * the worker thread, the end delegate from RunWorkerCompleted, and progress reports go through
 * ReportProgress_cb to either the progress delegate or a one-off callback. Notify fires a report
 * and returns at once, while NotifyLock passes the semaphore as the report's user state and blocks
 * until ReportProgress_cb has run the notification and released it.
 */
using System;
using System.Threading;
using System.ComponentModel;

namespace Actualizador
{
    public class MyBackgroundWorker : BackgroundWorker {
        private Thread MySelf=null;
        private Thread MyParent = null;
        public Object reference = null;
        private ProgressChangedEventArgs progress_args = null;
        private DoWorkEventArgs dowork_args = null;
        private RunWorkerCompletedEventArgs workcomplete_args = null;
        private MyBackStartDelegate StartRef = null;
        private MyBackNotifyDelegate NotifyRef = null;
        private MyBackEndDelegate EndRef = null;
        private MyBackNotifyCallbackDelegate NotifyRef_cb = null;
        private Object NotifyRef_obj = null;
        /// <summary>
        /// Created with zero free slots and a maximum of one, so WaitOne in NotifyLock blocks until
        /// ReportProgress_cb releases it.
        /// </summary>
        private Semaphore mylock = null;

        private void DoWork_cb(Object t, DoWorkEventArgs args) {
            //Este método es invocado siempre desde el contexto del otro thread
            MySelf = Thread.CurrentThread;
            dowork_args = args;
            StartRef(this);
        }

        private void RunWorkerCompleted_cb(Object t, RunWorkerCompletedEventArgs args) {
            workcomplete_args = args;
            EndRef(this);
        }

        private void ReportProgress_cb(object t, ProgressChangedEventArgs args) {
            progress_args = args;
            //La aplicación usa la clásica interfaz de eventos o callbacks
            if (NotifyRef == null) {
                if( NotifyRef_cb != null )
                    NotifyRef_cb(this, NotifyRef_obj);
            }
            //La aplicación usa delegados
            else
                NotifyRef(this);
            // Only reports sent by NotifyLock carry the semaphore as user state; Notify sends
            // none, so nothing is released for it.
            if (args.UserState == mylock)
                mylock.Release(1);
        }

        private MyBackgroundWorker() {
            //Este método es invocado siempre desde el contexto del thread principal
            MyParent = Thread.CurrentThread;
            this.DoWork += new DoWorkEventHandler(this.DoWork_cb);
            this.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_cb);
            this.ProgressChanged += new ProgressChangedEventHandler(this.ReportProgress_cb);
            this.WorkerSupportsCancellation = true;
            reference = null; //no tiene nada de referencia
            mylock = new Semaphore(0,1);
        }

        /// <summary>
        /// Without a progress delegate, reports reach the application only through a callback given
        /// to NotifyLock(cb, obj).
        /// </summary>
        public MyBackgroundWorker(MyBackStartDelegate dowork, MyBackEndDelegate runwork) : this() {
            StartRef = dowork;
            EndRef = runwork;
            NotifyRef = null;
            WorkerReportsProgress = true;
        }

        public MyBackgroundWorker(MyBackStartDelegate dowork, MyBackEndDelegate runwork, MyBackNotifyDelegate progress) : this() {
            StartRef = dowork;
            EndRef = runwork;
            NotifyRef = progress;
            WorkerReportsProgress = true;
        }

        public void Notify() {
            NotifyRef_cb = null;
            this.ReportProgress(0);
        }

        public void NotifyLock() {
            NotifyRef_cb = null;
            this.ReportProgress(0, mylock);
            mylock.WaitOne();
        }

        public void NotifyLock(MyBackNotifyCallbackDelegate cb, Object obj) {
            // NotifyRef is cleared so ReportProgress_cb takes the callback path, then restored
            // after the wait so later Notify calls reach the delegate again.
            MyBackNotifyDelegate back_up = NotifyRef;
            NotifyRef = null;
            NotifyRef_cb = cb;
            NotifyRef_obj = obj;
            this.ReportProgress(0, mylock);
            mylock.WaitOne();
            NotifyRef = back_up;
        }

        public delegate void MyBackStartDelegate (MyBackgroundWorker my);
        public delegate void MyBackNotifyDelegate (MyBackgroundWorker my);
        public delegate void MyBackEndDelegate (MyBackgroundWorker my);
        public delegate void MyBackNotifyCallbackDelegate (MyBackgroundWorker my, Object o);
    }
}
