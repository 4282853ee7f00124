using System;
using System.Runtime.InteropServices;

internal abstract class CMultiInstaceCntl : IDisposable
{
    private const uint ERROR_ALREADY_EXISTS = 183;

    protected bool m_bFirstInstance;

    protected unsafe void* m_hTermEvent;

    /// <summary>
    /// The instance that makes the named termination event first is the first instance; it starts
    /// the thread that waits for a later instance to signal that event.
    /// </summary>
    protected unsafe CMultiInstaceCntl(char* lpszTermEventName)
    {
        m_hTermEvent = Module1.CreateEventW(null, 0, 0, lpszTermEventName);
        m_bFirstInstance = m_hTermEvent != null && Module1.GetLastError() != ERROR_ALREADY_EXISTS;
        if (m_bFirstInstance)
        {
            Module1.CreateThread(null, 0, TerminationThreadRedir, (void*)GCHandle.ToIntPtr(GCHandle.Alloc(this)), 0, null);
        }
    }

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
        // lpParam holds the object that started the thread.
        GCHandle instance = GCHandle.FromIntPtr((IntPtr)lpParam);
        uint result = ((CMultiInstaceCntl)instance.Target).TerminationThreadProc();
        instance.Free();
        return result;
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
            unsafe
            {
                Module1.CloseHandle(m_hTermEvent);
            }
        }
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
}
