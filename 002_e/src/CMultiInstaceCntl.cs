using System;

internal abstract class CMultiInstaceCntl : IDisposable
{
    protected bool m_bFirstInstance;

    protected unsafe void* m_hTermEvent;

    protected abstract void OnTerminate();

    protected unsafe uint TerminationThreadProc()
    {
        // Waits with no timeout; a signal runs OnTerminate only while this object still holds the
        // first instance.
        if (0 == Module1.WaitForSingleObject(m_hTermEvent, uint.MaxValue) && m_bFirstInstance)
        {
            this.OnTerminate();
        }
        return 0;
    }

    protected static unsafe uint TerminationThreadRedir(void* lpParam)
    {
        return 0;
    }

    private unsafe void ReleaseInstance()
    {
        if (m_bFirstInstance)
        {
            // Cleared before signalling so this object's own wait thread wakes without calling
            // OnTerminate.
            m_bFirstInstance = false;
            Module1.SetEvent(m_hTermEvent);
        }
    }

    public bool IsFirstInstance()
    {
        return m_bFirstInstance;
    }

    public unsafe void TerminateFirstInstance()
    {
        if (!m_bFirstInstance)
        {
            Module1.SetEvent(m_hTermEvent);
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            this.ReleaseInstance();
        }
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
}
