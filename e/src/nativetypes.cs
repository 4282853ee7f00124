using System;
using System.Runtime.InteropServices;

/// <summary>
/// The ASD info header that the wrapper reads: 28 bytes, the first four of which are the output
/// device id.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 28)]
public struct tagASDINFOHEADER
{
	public uint dwOutDevID;
}

/// <summary>
/// The keys that the keyboard hook has seen, in a ring that the wrapper reads for its hotkeys.
/// </summary>
internal unsafe struct TKBDBUF
{
	public const uint SIZE = 32;
	public uint nWritten;
	public fixed uint vkCodes[(int)SIZE];
}

/// <summary>
/// A named block of memory shared with the wrapper.
/// </summary>
internal unsafe struct CSharedMemory
{
	private const uint PAGE_READWRITE = 0x04;
	private const uint FILE_MAP_ALL_ACCESS = 0xF001F;

	public void* hMapFile;
	public void* pData;

	/// <summary>
	/// Returns null when the memory cannot be made.
	/// </summary>
	public static CSharedMemory* Create(char* szName, uint dwSize)
	{
		// The invalid file handle asks for memory backed by the paging file.
		void* hMapFile = Module1.CreateFileMappingW((void*)-1, null, PAGE_READWRITE, 0, dwSize, szName);
		if (hMapFile == null)
		{
			return null;
		}
		CSharedMemory* pShMem = (CSharedMemory*)Module1.@new((ulong)sizeof(CSharedMemory));
		pShMem->hMapFile = hMapFile;
		pShMem->pData = Module1.MapViewOfFile(hMapFile, FILE_MAP_ALL_ACCESS, 0, 0, dwSize);
		return pShMem;
	}

	public static void Destroy(CSharedMemory* pShMem)
	{
		Module1.UnmapViewOfFile(pShMem->pData);
		Module1.CloseHandle(pShMem->hMapFile);
		Module1.delete(pShMem);
	}
}

/// <summary>
/// The low-level keyboard hook that puts every key pressed into the wrapper's key ring.
/// </summary>
internal unsafe struct CKeyboardHook
{
	private const int WH_KEYBOARD_LL = 13;
	private const ulong WM_KEYDOWN = 0x0100;

	private static readonly HOOKPROC s_HookProc = KeyboardProc;
	private static TKBDBUF* s_pkbdbuf;

	public void* hHook;

	public static CKeyboardHook* Install(HINSTANCE__* hInst, TKBDBUF* pkbdbuf)
	{
		s_pkbdbuf = pkbdbuf;
		CKeyboardHook* pHook = (CKeyboardHook*)Module1.@new((ulong)sizeof(CKeyboardHook));
		pHook->hHook = NativeMethods.SetWindowsHookExW(WH_KEYBOARD_LL, s_HookProc, hInst, 0);
		return pHook;
	}

	public static void Remove(CKeyboardHook* pHook)
	{
		NativeMethods.UnhookWindowsHookEx(pHook->hHook);
		Module1.delete(pHook);
		s_pkbdbuf = null;
	}

	private static long KeyboardProc(int nCode, ulong wParam, long lParam)
	{
		if (nCode >= 0 && wParam == WM_KEYDOWN && s_pkbdbuf != null)
		{
			// lParam points to the key's KBDLLHOOKSTRUCT, whose first field is the virtual key code.
			s_pkbdbuf->vkCodes[s_pkbdbuf->nWritten++ % TKBDBUF.SIZE] = *(uint*)lParam;
		}
		return NativeMethods.CallNextHookEx(null, nCode, wParam, lParam);
	}
}
