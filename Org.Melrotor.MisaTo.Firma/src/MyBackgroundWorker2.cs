using System;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;

namespace Org.Melrotor.MisaTo.Firma
{
    /// <summary>
    /// Clase de trabajo en hilos paraleloss
    /// </summary>
    class MyBackgroundWorker2
    {
        /// <summary>
        /// These are the only messages dispatched while ignoreMSG is set; WM_QUIT ends the wait
        /// instead.
        /// </summary>
        private const uint WM_PAINT = 0x000F;
        private const uint WM_QUIT = 0x0012;
        private const uint WM_TIMER = 0x0113;

        private BackgroundWorker backWork;
        private Thread MySelf, MyParent;
        private MyBackStartDelegate StartRef;
        private MyBackEndDelegate EndRef;

        public delegate void MyBackEndDelegate (MyBackgroundWorker2 my);
        public delegate void MyBackStartDelegate(MyBackgroundWorker2 my);

        private Semaphore mylock;

        public bool ignoreMSG = false;

        /// <summary>
        /// Delegates pasados por argumentos
        /// </summary>
        private Delegate delegate_finish;
        private Object[] finish_params;

        private Delegate delegate_entry;
        private Object[] args_entry;

        /// <summary>
        /// Ejecuta el trabajo en el subproceso con la cultura del hilo contenedor
        /// </summary>
        /// <param name="t">Contenedor de la información enviada por los subprocesos</param>
        /// <param name="args">argumentos recuperados del subproceso</param>
        private void Run(object t, DoWorkEventArgs args)
        {
            // Runs on the BackgroundWorker thread. It copies culture and UI culture from the
            // thread that built this object, so formatting and resources match the UI.
            MySelf = Thread.CurrentThread;
            MySelf.CurrentCulture = MyParent.CurrentCulture;
            MySelf.CurrentUICulture = MyParent.CurrentUICulture;
            // StartRef takes precedence; delegate_entry is used only when no start delegate was
            // given.
            if (this.StartRef != null)
            {
                this.StartRef(this);
            }
            else
            {
                try
                {
                    this.delegate_entry.DynamicInvoke(this.args_entry);
                }
                catch (Exception e)
                {
                    // A failure in delegate_entry shows its message and ends the whole process
                    // with exit code 0. Failures in StartRef are shown by the completion callback.
                    MessageBox.Show(e.Message);
                    Environment.Exit(0);
                }
            }
            // Cleared before DoWork returns, so the modal loop dispatches the completion message
            // that BackgroundWorker posts to the starting thread.
            ignoreMSG = false;
        }

        /// <summary>
        /// Establece una llamada fuera de hilo de trabajo o externo
        /// </summary>
        /// <param name="delegate_finish"></param>
        public void SetCallbackFinish(Delegate delegate_finish)
        {
            this.delegate_finish = delegate_finish;
        }

        /// <summary>
        /// Establece los datos de retorno de la función
        /// </summary>
        /// <param name="finish_params"></param>
        public void SetReturnParams(params Object[] finish_params)
        {
            this.finish_params = finish_params;
        }

        private bool inModalWait = false;

        /// <summary>
        /// Establece lo generado en el subproceso una vez acaba
        /// </summary>
        /// <param name="t">Argumentos de avance de hilo</param>
        /// <param name="args">Argumentos de trabajo</param>
        private void RunWorkerCompleted_cb(object t, RunWorkerCompletedEventArgs args)
        {   
            // A failure of the start delegate is shown; the completion then goes on, so the
            // caller's end delegate still restores its form.
            if (args.Error != null)
            {
                MessageBox.Show(args.Error.Message);
            }
            // During a modal wait, clearing the flag ends the RunAndLockForm loop, and neither
            // EndRef nor delegate_finish is called.
            if (this.inModalWait){
                this.inModalWait = false;
            }else if (this.EndRef != null)
            {
                this.EndRef(this);
            }
            else if (this.delegate_finish != null)
            {
                this.delegate_finish.DynamicInvoke(this.finish_params);
            }
        }

        /// <summary>
        /// Operador de avance de proceso
        /// </summary>
        /// <param name="t">Vector de argumentos de avance</param>
        /// <param name="args">datos de trabajo</param>
        private void ReportProgress_cb(object t, ProgressChangedEventArgs args)
        {
            // Runs on the thread that started the worker. Clearing ignoreMSG lets the modal loop
            // dispatch every message again.
            this.ignoreMSG = false;
            this.inside_notify = true;
            this.callback_delegate.DynamicInvoke(this.callback_params);
            // Only NotifyLock sets releaseLock. The flag is cleared before the release, because
            // the woken worker may set it again at once for its next NotifyLock.
            if (this.releaseLock)
            {
                this.releaseLock = false;
                this.mylock.Release(1);
            }
            this.inside_notify = false;
        }

        /// <summary>
        /// Establece y corre el proceso en segundo plano
        /// </summary>
        /// <param name="delegate_entry">función de ejecución</param>
        /// <param name="args_entry">argumentos de dicha función</param>
        public void Run(Delegate delegate_entry, params Object[] args_entry)
        {
            this.inModalWait = false;
            this.args_entry = args_entry;
            this.delegate_entry = delegate_entry;
            // BackgroundWorker refuses RunWorkerAsync while it is busy, so a new run must wait for
            // the previous completion.
            backWork.RunWorkerAsync();
        }


        /// <summary>
        /// Ejecuta el proceso en trabajo
        /// </summary>
        public void Run()
        {
            this.inModalWait = false;
            // Without a start delegate nothing is started, and no completion callback follows.
            if (this.StartRef != null)
            {
                backWork.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Ejecuta el proceso en un subhilo pero espera la ejecución sin cerrar el control
        /// de hilos
        /// </summary>
        public void RunAndLockForm(Form f)
        {
            // Set before starting, so the completion callback ends the loop below whenever it
            // arrives.
            this.inModalWait = true;
            bool enablef = false;

            WinCalls.NativeMessage theMSG;
            theMSG = new WinCalls.NativeMessage();
            // The form is disabled only if it was enabled and re-enabled only in that case, so a
            // form that was already disabled stays disabled.
            if (f != null && f.Enabled)
            {
                enablef = true;
                f.Enabled = false;
            }
            backWork.RunWorkerAsync();
            while (inModalWait)
            {
                // Pumps messages for every window of this thread, keeping the UI painting while
                // the worker runs. The completion callback also arrives through this loop.
                WinCalls.GetMessage(out theMSG, IntPtr.Zero, 0, 0);

                if (this.ignoreMSG)
                {
                    // While ignoreMSG is set, input and other messages are fetched and dropped.
                    // WM_QUIT ends the wait even if the worker is still running.
                    if (theMSG.msg == WM_QUIT)
                    {
                        break;
                    }
                    else if (theMSG.msg == WM_PAINT || theMSG.msg == WM_TIMER)
                    {
                        WinCalls.TranslateMessage(ref theMSG);
                        WinCalls.DispatchMessage(ref theMSG);
                    }
                }
                else
                {
                    WinCalls.TranslateMessage(ref theMSG);
                    WinCalls.DispatchMessage(ref theMSG);
                }
            }
            if (f != null)
            {
                if (enablef)
                {
                    f.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Generación del sistema de requerimientos de avance
        /// </summary>
        private void Setup_MyBackgroundWorker2()
        {
            // Records the creating thread, whose culture the worker copies. Progress and
            // completion callbacks are marshalled through the synchronization context current when
            // RunWorkerAsync is called.
            MyParent = Thread.CurrentThread;
            this.backWork = new BackgroundWorker();
            this.backWork.DoWork += new DoWorkEventHandler(this.Run);
            this.backWork.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.RunWorkerCompleted_cb);
            this.backWork.ProgressChanged += new ProgressChangedEventHandler(this.ReportProgress_cb);
            this.backWork.WorkerSupportsCancellation = true;
            this.backWork.WorkerReportsProgress = true;
            // Initial count 0 and maximum 1, so NotifyLock blocks until ReportProgress_cb releases
            // it once.
            this.mylock = new Semaphore(0, 1);
        }

        /// <summary>
        /// generación de control de trabajo
        /// </summary>
        /// <param name="dowork"></param>
        /// <param name="endwork"></param>
        public MyBackgroundWorker2(MyBackStartDelegate dowork, MyBackEndDelegate endwork)
        {
            Setup_MyBackgroundWorker2();
            this.StartRef = dowork;
            this.EndRef = endwork;
        }

        /// <summary>
        /// generación de control de trabajo
        /// </summary>
        /// <param name="dowork"></param>
        public MyBackgroundWorker2(MyBackStartDelegate dowork)
        {
            Setup_MyBackgroundWorker2();
            this.StartRef = dowork;
        }


        /// <summary>
        /// generación de control de trabajo
        /// </summary>
        public MyBackgroundWorker2()
        {
            Setup_MyBackgroundWorker2();
        }

        private Delegate callback_delegate;
        private Object[] callback_params;
        private bool releaseLock;
        bool inside_notify;

        /// <summary>
        /// Aviso a clase de trabajo
        /// </summary>
        /// <param name="callback_delegate">clase de trabajo</param>
        /// <param name="callback_params">parámetros de trabajo</param>
        public void Notify(Delegate callback_delegate, params Object[] callback_params)
        {
            this.callback_delegate = callback_delegate;
            this.callback_params = callback_params;
            this.releaseLock = false;
            // Does not wait. The delegate and parameters are read when the progress callback runs,
            // so a second Notify before then replaces them.
            this.backWork.ReportProgress(0);
        }

        /// <summary>
        /// Establece un bloqueo de espera
        /// </summary>
        /// <param name="callback_delegate"></param>
        /// <param name="callback_params"></param>
        public void NotifyLock(Delegate callback_delegate, params Object[] callback_params)
        {
            this.callback_delegate = callback_delegate;
            this.callback_params = callback_params;
            this.releaseLock = true;
            this.backWork.ReportProgress(0);
            // Blocks the worker thread until the starting thread has run the callback. It must be
            // called from the worker; on the starting thread it would wait for itself.
            this.mylock.WaitOne();
        }

    }
}
