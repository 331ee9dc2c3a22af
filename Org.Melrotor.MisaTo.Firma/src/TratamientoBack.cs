using System;
using System.Windows.Forms;
using System.ComponentModel;
using static Org.Melrotor.MisaTo.NortaRio.Utils;

namespace Org.Melrotor.MisaTo.Firma
{
    /// <summary>
    /// Runs Inicio on a worker thread, then Retorna with its result. Report passes a callback
    /// through ProgressChanged.
    /// </summary>
    class TratamientoBack
    {
        BackgroundWorker BackgroundWorker1;
        public delegate void RetornaTratamiento(object Resultado);
        public delegate void Comunica(object Objeto);
        public delegate object InicioTratamiento(object Param);
        Object Result;
        InicioTratamiento Inicio;
        RetornaTratamiento Retorna;
        Comunica comunicacion;
        Object Param;
        Object Pass;
        public TratamientoBack(InicioTratamiento i, RetornaTratamiento r, Object p)
        {
            BackgroundWorker1 = new BackgroundWorker();
            BackgroundWorker1.WorkerReportsProgress = true;
            BackgroundWorker1.DoWork += new DoWorkEventHandler(BackgroundWorker1_DoWork);
            BackgroundWorker1.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundWorker1_RunWorkerCompleted);
            BackgroundWorker1.ProgressChanged += new ProgressChangedEventHandler(BackgroundWorker1_ProgressChanged);
            Inicio = i;
            Retorna = r;
            Param = p;
        }
        /// <summary>
        /// RunWorkerAsync throws InvalidOperationException while a run is still busy; only one run
        /// at a time.
        /// </summary>
        public void Start()
        {
            BackgroundWorker1.RunWorkerAsync();
        }
        private void BackgroundWorker1_DoWork(Object sender, DoWorkEventArgs e)
        {
            // If Inicio throws, BackgroundWorker stores the exception in e.Error, and the completion
            // handler rethrows it instead of calling Retorna with the old Result.
            Result = Inicio(Param);
        }
        private void BackgroundWorker1_RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
                throw new InvalidOperationException(e.Error.Message, e.Error);
            Retorna(Result);
        }
        private void BackgroundWorker1_ProgressChanged(Object sender, ProgressChangedEventArgs e)
        {
            Object[] estado = (Object[])e.UserState;
            ((Comunica)estado[0])(estado[1]);
        }
        /// <summary>
        /// Pass and comunicacion are single fields, but each report carries its own callback and
        /// data in the progress user state, so a later Report does not change an earlier one.
        /// </summary>
        public void Report(Comunica funcion, Object O)
        {
            Pass = O;
            comunicacion = funcion;
            BackgroundWorker1.ReportProgress(0, new Object[] { funcion, O });
        }
    }
}
