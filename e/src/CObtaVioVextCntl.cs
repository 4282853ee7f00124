using System;

public class CObtaVioVextCntl : IDisposable
{
    private uint m_dwVendorID;
    private unsafe tagASDINFOHEADER* m_pAsdInfo;

    public unsafe CObtaVioVextCntl()
    {
        m_dwVendorID = 0;
        // One header per object, freed in Dispose. The getters and setters below dereference it,
        // so none may be called after Dispose.
        m_pAsdInfo = (tagASDINFOHEADER*)Module1.@new((ulong)sizeof(tagASDINFOHEADER));
    }

    public uint GetVendorID()
    {
        // Only the constructor sets this, and it sets it to 0.
        return m_dwVendorID;
    }

    public unsafe uint GetOutDevID()
    {
        return m_pAsdInfo->dwOutDevID;
    }

    public unsafe void SetOutDevID(uint dwOutDevID)
    {
        m_pAsdInfo->dwOutDevID = dwOutDevID;
    }

    /// <summary>
    /// Returns the object's own block, not a copy, so it is valid only until Dispose.
    /// </summary>
    public unsafe tagASDINFOHEADER* GetAsdInfo()
    {
        return m_pAsdInfo;
    }

    public unsafe HICON__* LoadIconW(char* lpIconName)
    {
        // A null name gives the executable's own handle, so resources load from the program
        // itself.
        return Module1.LoadIconW(Module1.GetModuleHandleW(null), lpIconName);
    }

    public unsafe HBITMAP__* LoadBitmapW(char* lpBitmapName)
    {
        return Module1.LoadBitmapW(Module1.GetModuleHandleW(null), lpBitmapName);
    }

    public unsafe int LoadStringW(uint uID, char* lpBuffer, int nBufferMax)
    {
        int length = Module1.LoadStringW(Module1.GetModuleHandleW(null), uID, lpBuffer, nBufferMax);
        // On failure the buffer is emptied so callers read no stale text.
        if (length == 0)
        {
            *lpBuffer = '\0';
        }
        return length;
    }

    protected virtual unsafe void Dispose(bool disposing)
    {
        Module1.delete(m_pAsdInfo);
        m_pAsdInfo = null;
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
}
