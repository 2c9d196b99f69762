/*
 * Checks that progress calls made on a worker thread reach the form's overridable hooks on the
 * thread that created the form, in the order they were made, and that AbortWork turns IsAborting
 * on. A subclass records each hook call and marks any call that arrives on another thread.
 */
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using BrileTor.ApplicationFramework;
using Xunit;

namespace BrileTor.Tests.ApplicationFramework
{
    public class ProgressFormTests
    {
        private class RecordingForm : ProgressForm
        {
            public readonly List<string> Calls = new List<string>();
            /// <summary>
            /// Set while the form is built on the test thread, so it holds that thread's id, which
            /// Record compares against.
            /// </summary>
            public int FormThread = Thread.CurrentThread.ManagedThreadId;

            private void Record(string call)
            {
                Calls.Add(call + (Thread.CurrentThread.ManagedThreadId == FormThread ? "" : " off-thread"));
            }

            protected override void DoBegin(int minimum, int maximum) { Record("Begin " + minimum + "-" + maximum); }
            protected override void DoSetText(string text) { Record("SetText " + text); }
            protected override void DoStepTo(int val) { Record("StepTo " + val); }
            protected override void DoEnd() { Record("End"); }
        }

        [Fact]
        public void WorkerCallsReachTheFormThread()
        {
            RecordingForm form = new RecordingForm();
            Assert.NotEqual(System.IntPtr.Zero, form.Handle);
            // abortingBefore starts true, so the later False assertion proves that the worker
            // really read IsAborting before AbortWork.
            bool abortingBefore = true, abortingAfter = false;
            Thread worker = new Thread(delegate ()
            {
                form.Begin(0, 10);
                abortingBefore = form.IsAborting;
                form.SetText("Generating thumbnail: 1 of 10");
                form.StepTo(4);
                form.AbortWork();
                abortingAfter = form.IsAborting;
                form.End();
            });
            worker.Start();
            // The test thread is the form's thread, so it keeps handling messages until the worker
            // ends; hook calls handed to that thread run there.
            while (worker.IsAlive)
                Application.DoEvents();

            Assert.Equal(new[] { "Begin 0-10", "SetText Generating thumbnail: 1 of 10", "StepTo 4", "End" }, form.Calls);
            Assert.True(form.IsThreadRunning);
            Assert.False(abortingBefore);
            Assert.True(abortingAfter);
            form.Dispose();
        }
    }
}
