/*
 * Covers log writing to a path supplied by delegates, and ThreadHelper, which runs work on another
 * thread and posts notifications back with NotifyMainLoop. The thread tests check which thread
 * runs the work and which runs the notification, and whose input is dropped while work runs.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Org.Melrotor.MisaTo.NortaRio;
using Xunit;

namespace Security.Tests.NortaRio
{
    public class LogAndThreadTests
    {
        /// <summary>
        /// Runs each post at once on the posting thread, unlike a context that queues posts to its
        /// owner.
        /// </summary>
        class InlineContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) { d(state); }
        }

        [Fact]
        public void LogIsWrittenToThePathGivenByTheDelegates()
        {
            string path = Path.GetTempFileName();
            File.Delete(path);
            LogReg.active = false; // closes a log another part's test may have opened
            // Turning logging off and then on makes the next Log open its file at the delegate's
            // path.
            LogReg.active = true;
            LogReg.set_getPathDelegate(() => path);
            LogReg.set_setPathDelegate(p => path = p);
            LogReg.Log("firma correcta");
            // The set-path delegate can change path during Log, so the file name is read only
            // afterwards.
            string file = path;
            LogReg.active = false;
            LogReg.set_getPathDelegate(null);
            LogReg.set_setPathDelegate(null);
            LogReg.active = true;
            Assert.Contains("firma correcta\r\n", File.ReadAllText(file));
            File.Delete(file);
        }

        [Fact]
        public void RunNotifiesAWinFormsThreadThatIsNotTheFirstOne()
        {
            // Mono's WinForms context posts to the first thread that used WinForms; end one here.
            Thread first = new Thread(() => { new System.Windows.Forms.Form().Dispose(); });
            first.Start();
            first.Join();
            bool notified = false;
            Thread ui = new Thread(() => {
                new System.Windows.Forms.Form().Dispose();
                ThreadHelper th = new ThreadHelper();
                th.Run(delegate { th.NotifyMainLoop(delegate { notified = true; }); });
                // Pumps messages for at most 500 rounds of 10 ms, about five seconds, so the
                // posted notification can run here. The loop stops once notified is set.
                for (int i = 0; i < 500 && !notified; i++) { System.Windows.Forms.Application.DoEvents(); Thread.Sleep(10); }
            });
            ui.Start();
            ui.Join();
            Assert.True(notified);
        }

        [Fact]
        public void WorkRunsOnAnotherThreadAndNotifyOnTheCaller()
        {
            // A context that runs posts elsewhere (here: on the worker) must not take the notify from the caller.
            SynchronizationContext old = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new InlineContext());
            ThreadHelper th = new ThreadHelper();
            SynchronizationContext.SetSynchronizationContext(old);
            // worker starts equal to caller, so the NotEqual check fails if the work never ran.
            int caller = Thread.CurrentThread.ManagedThreadId, worker = caller, notified = 0;
            bool finished = false;
            th.RunLockInputEvents(delegate {
                worker = Thread.CurrentThread.ManagedThreadId;
                Thread.Sleep(50);
                th.NotifyMainLoop(delegate { notified = Thread.CurrentThread.ManagedThreadId; });
                finished = true;
            });
            // finished being true already shows that the call waits for the work. notified equal
            // to caller shows that the notification ran on the waiting thread.
            Assert.True(finished);
            Assert.NotEqual(caller, worker);
            Assert.Equal(caller, notified);
        }

        [Fact]
        public void InputLockDropsOnlyTheLockingThreadsInput()
        {
            // Mono's message filters see every thread's messages: a dialog of the worker must keep its keys.
            ThreadHelper th = new ThreadHelper();
            bool workerDropped = true, callerDropped = false;
            th.RunLockInputEvents(delegate {
                Message key = Message.Create(IntPtr.Zero, 0x100, IntPtr.Zero, IntPtr.Zero); // WM_KEYDOWN
                // FilterMessage returns true when a filter drops the message. The worker's key
                // must pass, and the same key checked on the caller must be dropped.
                workerDropped = Application.FilterMessage(ref key);
                th.NotifyMainLoop(delegate { callerDropped = Application.FilterMessage(ref key); });
            });
            Assert.False(workerDropped);
            Assert.True(callerDropped);
        }
    }
}
