/*
 * Trace listener that drops all written text but forwards assertion failures to a
 * DefaultTraceListener, so Fail calls still produce the default failure report.
 */
using System.Diagnostics;

namespace Torlalor.ServiceEngineering.NetworkCommunication
{
    internal class DummyTraceListener : TraceListener
    {
        public override void Write(string message)
        {
        }

        public override void WriteLine(string message)
        {
        }

        /// <summary>
        /// DebuggerNonUserCode lets the debugger step over this forwarding rather than stop inside
        /// it.
        /// </summary>
        [DebuggerNonUserCode]
        public override void Fail(string message)
        {
            base.Fail(message);
            defaultTraceListener.Fail(message);
        }

        [DebuggerNonUserCode]
        public override void Fail(string message, string detailMessage)
        {
            base.Fail(message, detailMessage);
            defaultTraceListener.Fail(message, detailMessage);
        }

        private DefaultTraceListener defaultTraceListener = new DefaultTraceListener();
    }
}
