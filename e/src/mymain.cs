/*
 * Holds the main application state: the license, the control object, window and icon handles, the
 * keyboard hook and shared-memory pointers. The static TheMain lets CheckAttribute reach the
 * license manager. EnableWrapper turns on shared memory and then the keyboard hook only under a
 * valid license. It records the new state only when shared memory succeeds, and refreshes the tray
 * icon in every case. The Redir methods forward dialog messages to the instance dialog procedures
 * with the DLGPROC signature.
 */
using System;

internal unsafe delegate int DLGPROC(HWND__* hWnd, uint message, ulong wParam, long lParam);

internal unsafe partial class CMain : CMultiInstaceCntl
{
	private const uint WM_COMMAND = 0x0111;
	private const ulong ID_TERMINATE_COMMAND = 10305;

	private Obtavio.Licensing.LicenseManager licenseManager;
	private Obtavio.Licensing.Product product;
	public static CMain TheMain;
	protected CObtaVioVextCntl m_VextCntl;
	protected int m_ShowSplash;
	protected HBITMAP__* m_hSplashBmp;
	protected HWND__* m_hWnd;
	protected HINSTANCE__* m_hInst;
	protected uint m_uUIEvent;
	protected int m_bDialogboxActive;
	protected HICON__* m_IconEnabled;
	protected HICON__* m_IconDisabled;
	protected CKeyboardHook* m_KeyboardHook;
	protected CSharedMemory* m_CntlShMem;
	protected CSharedMemory* m_KbdShMem;
	protected void* m_hMapFile;
	protected TKBDBUF* m_pkbdbuf;
	protected bool m_validLicense;
	protected int m_bWrapperEnabled;

	/// <summary>
	/// TheMain must be assigned before this is called.
	/// </summary>
	public static bool CheckAttribute(Obtavio.Licensing.Attribute attribute)
	{
		return TheMain.licenseManager.CheckAttribute(attribute);
	}

	protected override void OnTerminate()
	{
		// SendMessageW returns only after the window has handled the command, so that handling
		// finishes before COM is uninitialized.
		NativeMethods.SendMessageW(m_hWnd, WM_COMMAND, ID_TERMINATE_COMMAND, 0L);
		NativeMethods.CoUninitialize();
		GC.KeepAlive(this);
	}

	protected void EnableWrapper(bool bEnable)
	{
		// Without a valid license the request becomes a disable, for example a request of true
		// with m_validLicense false installs with 0.
		bEnable = m_validLicense && bEnable;
		// If shared memory setup fails, the keyboard hook and m_bWrapperEnabled stay as they were,
		// and the icon shows that previous state.
		if (InstallCntlShMem(bEnable ? 1 : 0))
		{
			InstallKeyboard(bEnable ? 1 : 0);
			m_bWrapperEnabled = bEnable ? 1 : 0;
		}
		EnableTrayIcon(m_bWrapperEnabled);
	}

	protected void TempEnableWrapper(int bEnable)
	{
		// Switches only the keyboard hook; shared memory and m_bWrapperEnabled are left unchanged.
		InstallKeyboard(bEnable);
	}

	protected void ExecConfigDialog(HWND__* hParentWnd)
	{
		ExecConfigDialog(hParentWnd, 0u);
	}

	/// <summary>
	/// Each Redir method has the DLGPROC signature and passes its arguments through unchanged.
	/// </summary>
	protected int ParamDlgProcRedir(HWND__* hWnd, uint message, ulong wParam, long lParam)
	{
		return ParamDlgProc(hWnd, message, wParam, lParam);
	}

	protected int HotkeysDlgProcRedir(HWND__* hWnd, uint message, ulong wParam, long lParam)
	{
		return HotkeysDlgProc(hWnd, message, wParam, lParam);
	}

	protected int AboutDlgProcRedir(HWND__* hWnd, uint message, ulong wParam, long lParam)
	{
		return AboutDlgProc(hWnd, message, wParam, lParam);
	}

	protected int OpenASDProcRedir(HWND__* hWnd, uint message, ulong wParam, long lParam)
	{
		return OpenASDDlgProc(hWnd, message, wParam, lParam);
	}

	protected int StartUpProcRedir(HWND__* hWnd, uint message, ulong wParam, long lParam)
	{
		return StartupDlgProc(hWnd, message, wParam, lParam);
	}
}
