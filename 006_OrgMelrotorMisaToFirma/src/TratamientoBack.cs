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
            // If Inicio throws, BackgroundWorker stores the exception in e.Error. Result keeps its
            // old value (null on the first run), and Retorna is still called.
            Result = Inicio((Object)Param);
        }
        private void BackgroundWorker1_RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
            Retorna((Object)Result);
        }
        private void BackgroundWorker1_ProgressChanged(Object sender, ProgressChangedEventArgs e)
        {
            comunicacion(Pass);
        }
        /// <summary>
        /// Pass and comunicacion are single fields. A second Report before the first is delivered
        /// overwrites both, so the first callback sees the later data.
        /// </summary>
        public void Report(Comunica funcion, Object O)
        {
            Pass = O;
            comunicacion = funcion;
            BackgroundWorker1.ReportProgress(0);
        }
    }
}
