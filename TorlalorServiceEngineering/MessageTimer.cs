using System;
using System.Threading;
using Torlalor.ServiceEngineering.NetworkCommunication;

class MessageTimer : IDisposable
{
    //<Event declaration>
    public event EventHandler<MessageTimeoutEventArgs> MessageTimeout;
    //</Event declaration>
    private Timer timeoutMonitor;
    private UInt32 deviceAddress;
    private UInt32 requestID;
    private long timeout;
    private bool isDisposed;

    public MessageTimer (UInt32 deviceAddress, UInt32 requestID, long timeout)
    {
        // Created with no due time, so the callback cannot fire until StartTimer sets one.
        timeoutMonitor = new Timer(OnMessageTimedout);
        this.deviceAddress = deviceAddress;
        this.requestID = requestID;
        this.timeout = timeout;
    }

    public void StartTimer()
    {
        // Fires once after timeout milliseconds; the infinite period stops it repeating.
        this.timeoutMonitor.Change(this.timeout, Timeout.Infinite); 
    }

    private void OnMessageTimedout(object o)
    {
        Utils.Log(LogCategory.Debug, "[Begin] - MessageTimer timedout, Thread ID = {0}",
                      Thread.CurrentThread.ManagedThreadId.ToString());
        // Runs on a thread-pool thread. The timer is released and marked disposed before the event
        // is raised; whichever of this and Dispose takes the timer first disposes it.
        Timer monitor = Interlocked.Exchange(ref this.timeoutMonitor, null);
        if (monitor != null)
        {
            monitor.Dispose();
        }
        this.isDisposed = true; 
        MessageTimeout(this, new MessageTimeoutEventArgs(this.deviceAddress, this.requestID));
        Utils.Log(LogCategory.Debug, "[End] - MessageTimer timedout, Thread ID = {0}",
                      Thread.CurrentThread.ManagedThreadId.ToString());
    }
        
    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);        
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!isDisposed)
        {
            // This object and its subobject will need to be disposed of...
            Timer monitor = Interlocked.Exchange(ref this.timeoutMonitor, null);
            if (monitor != null)
            {
                monitor.Dispose();
            }
        }

        isDisposed = true;        
    }

    ~MessageTimer()
    {
        Dispose(false);
    }
}
