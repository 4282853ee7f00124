using System;
using System.Runtime.InteropServices;

/// <summary>
/// The start of the tray controller: TheMain, its hidden tray window, the tray icon and menu, and
/// the shared memory and keyboard hook through which it switches the stereo wrapper.
/// </summary>
internal unsafe partial class CMain
{
	private const uint WM_DESTROY = 0x0002;
	private const uint WM_INITDIALOG = 0x0110;
	private const uint WM_APP = 0x8000;
	private const long WM_LBUTTONUP = 0x0202;
	private const long WM_RBUTTONUP = 0x0205;
	private const ulong IDOK = 1;
	private const ulong IDCANCEL = 2;
	private const uint NIM_ADD = 0x0;
	private const uint NIM_MODIFY = 0x1;
	private const uint NIM_DELETE = 0x2;
	private const uint NIF_MESSAGE = 0x1;
	private const uint NIF_ICON = 0x2;
	private const uint NIF_TIP = 0x4;
	private const uint MF_STRING = 0x0;
	private const uint MF_CHECKED = 0x8;
	private const uint TPM_RIGHTBUTTON = 0x2;
	private const uint TPM_RETURNCMD = 0x100;

	private const int IDD_TRAYWINDOW = 101;
	private const int IDD_PARAM = 102;
	private const int IDD_HOTKEYS = 103;
	private const int IDD_ABOUT = 104;
	private const int IDD_OPENASD = 105;
	private const int IDD_STARTUP = 106;
	private const int IDI_ENABLED = 110;
	private const int IDI_DISABLED = 111;
	private const int IDB_SPLASH = 120;
	private const int IDC_SPLASH = 1001;
	private const int IDC_ASD_VENDOR = 1002;
	private const int IDC_ASD_OUTDEV = 1003;
	private const uint STM_SETIMAGE = 0x0172;
	private const ulong IMAGE_BITMAP = 0;

	private const ulong ID_WRAPPER_SWITCH = 10301;
	private const ulong ID_CONFIG = 10302;
	private const ulong ID_HOTKEYS = 10303;
	private const ulong ID_ABOUT = 10304;
	private const ulong ID_OPEN_ASD = 10306;

	private static readonly char* s_szTermEventName = (char*)Marshal.StringToHGlobalUni("obtaVioStereoTerminate");
	private static readonly char* s_szCntlShMemName = (char*)Marshal.StringToHGlobalUni("obtaVioStereoCntl");
	private static readonly char* s_szKbdShMemName = (char*)Marshal.StringToHGlobalUni("obtaVioStereoKbd");

	public CMain() : base(s_szTermEventName)
	{
		m_hInst = Module1.GetModuleHandleW(null);
		product = new Obtavio.Licensing.Product("obtaVio Stereo");
		licenseManager = new Obtavio.Licensing.LicenseManager(product);
		m_validLicense = licenseManager.CheckAttribute(new Obtavio.Licensing.Attribute("Wrapper"));
		m_VextCntl = new CObtaVioVextCntl();
		m_IconEnabled = m_VextCntl.LoadIconW((char*)IDI_ENABLED);
		m_IconDisabled = m_VextCntl.LoadIconW((char*)IDI_DISABLED);
		m_hSplashBmp = m_VextCntl.LoadBitmapW((char*)IDB_SPLASH);
		m_ShowSplash = 1;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && m_CntlShMem != null)
		{
			CSharedMemory.Destroy(m_CntlShMem);
			m_CntlShMem = null;
		}
		base.Dispose(disposing);
	}

	[STAThread]
	public static int Main()
	{
		CreateTheMain();
		return TheMain.Run();
	}

	/// <summary>
	/// Creates TheMain and registers its Dispose to run at exit. A failure becomes a
	/// ModuleLoadException carrying its cause; when the cleanup after it fails too, a
	/// ModuleLoadExceptionHandlerException carries both.
	/// </summary>
	private static void CreateTheMain()
	{
		CMain main = null;
		try
		{
			main = new CMain();
			e.ModuleUninitializer._ModuleUninitializer.AddHandler(delegate { main.Dispose(); });
			TheMain = main;
		}
		catch (Exception primary)
		{
			try
			{
				if (main != null)
				{
					main.Dispose();
				}
			}
			catch (Exception nested)
			{
				throw new e.ModuleLoadExceptionHandlerException(e.ModuleLoadException.Nested, primary, nested);
			}
			throw new e.ModuleLoadException("The stereo tray controller failed to start.\n", primary);
		}
	}

	private int Run()
	{
		// A second start ends the first, then ends itself.
		if (!IsFirstInstance())
		{
			TerminateFirstInstance();
			return 0;
		}
		m_uUIEvent = WM_APP + 1;
		m_hWnd = NativeMethods.CreateDialogParamW(m_hInst, (char*)IDD_TRAYWINDOW, null, TrayWndProc, 0);
		if (m_ShowSplash != 0)
		{
			NativeMethods.DialogBoxParamW(m_hInst, (char*)IDD_STARTUP, m_hWnd, StartUpProcRedir, 0);
		}
		EnableWrapper(true);

		tagMSG msg;
		while (NativeMethods.GetMessageW(&msg, null, 0, 0) > 0)
		{
			NativeMethods.DispatchMessageW(&msg);
		}

		EnableWrapper(false);
		NOTIFYICONDATAW nid = TrayIconData(m_bWrapperEnabled);
		NativeMethods.Shell_NotifyIconW(NIM_DELETE, &nid);
		return (int)msg.wParam;
	}

	private int TrayWndProc(HWND__* hWnd, uint message, ulong wParam, long lParam)
	{
		if (message == m_uUIEvent)
		{
			if ((lParam == WM_RBUTTONUP || lParam == WM_LBUTTONUP) && m_bDialogboxActive == 0)
			{
				ShowTrayMenu(hWnd);
			}
			return 1;
		}
		switch (message)
		{
		case WM_COMMAND:
			OnCommand(hWnd, wParam & 0xFFFF);
			return 1;
		case WM_DESTROY:
			NativeMethods.PostQuitMessage(0);
			return 1;
		}
		return 0;
	}

	private void ShowTrayMenu(HWND__* hWnd)
	{
		void* hMenu = NativeMethods.CreatePopupMenu();
		fixed (char* szSwitch = "Stereo wrapper on", szConfig = "Configuration...", szHotkeys = "Hotkeys...",
			szOpenASD = "Open ASD...", szAbout = "About...")
		{
			NativeMethods.AppendMenuW(hMenu, m_bWrapperEnabled != 0 ? MF_CHECKED : MF_STRING, ID_WRAPPER_SWITCH, szSwitch);
			NativeMethods.AppendMenuW(hMenu, MF_STRING, ID_CONFIG, szConfig);
			NativeMethods.AppendMenuW(hMenu, MF_STRING, ID_HOTKEYS, szHotkeys);
			NativeMethods.AppendMenuW(hMenu, MF_STRING, ID_OPEN_ASD, szOpenASD);
			NativeMethods.AppendMenuW(hMenu, MF_STRING, ID_ABOUT, szAbout);
		}
		uint command = NativeMethods.TrackPopupMenu(hMenu, TPM_RETURNCMD | TPM_RIGHTBUTTON, 0, 0, 0, hWnd, null);
		NativeMethods.DestroyMenu(hMenu);
		if (command != 0)
		{
			OnCommand(hWnd, command);
		}
	}

	private void OnCommand(HWND__* hWnd, ulong command)
	{
		if (command == ID_TERMINATE_COMMAND)
		{
			NativeMethods.DestroyWindow(hWnd);
			return;
		}
		if (command == ID_WRAPPER_SWITCH)
		{
			EnableWrapper(m_bWrapperEnabled == 0);
			return;
		}
		// One dialog at a time: the tray menu stays closed while one is open.
		m_bDialogboxActive = 1;
		switch (command)
		{
		case ID_CONFIG:
			ExecConfigDialog(hWnd);
			break;
		case ID_HOTKEYS:
			NativeMethods.DialogBoxParamW(m_hInst, (char*)IDD_HOTKEYS, hWnd, HotkeysDlgProcRedir, 0);
			break;
		case ID_ABOUT:
			NativeMethods.DialogBoxParamW(m_hInst, (char*)IDD_ABOUT, hWnd, AboutDlgProcRedir, 0);
			break;
		case ID_OPEN_ASD:
			NativeMethods.DialogBoxParamW(m_hInst, (char*)IDD_OPENASD, hWnd, OpenASDProcRedir, 0);
			break;
		}
		m_bDialogboxActive = 0;
	}

	/// <summary>
	/// Writes whether the wrapper is on, then the ASD info header, into the control shared memory
	/// that the wrapper reads. Returns false when that memory cannot be made.
	/// </summary>
	protected bool InstallCntlShMem(int bEnable)
	{
		if (m_CntlShMem == null)
		{
			m_CntlShMem = CSharedMemory.Create(s_szCntlShMemName, (uint)(sizeof(int) + sizeof(tagASDINFOHEADER)));
			if (m_CntlShMem == null)
			{
				return false;
			}
		}
		*(int*)m_CntlShMem->pData = bEnable;
		*(tagASDINFOHEADER*)((int*)m_CntlShMem->pData + 1) = *m_VextCntl.GetAsdInfo();
		return true;
	}

	/// <summary>
	/// Installs the keyboard hook and the key ring it shares with the wrapper for its hotkeys, or
	/// removes both.
	/// </summary>
	protected void InstallKeyboard(int bEnable)
	{
		if (bEnable != 0 && m_KeyboardHook == null)
		{
			m_KbdShMem = CSharedMemory.Create(s_szKbdShMemName, (uint)sizeof(TKBDBUF));
			if (m_KbdShMem != null)
			{
				m_pkbdbuf = (TKBDBUF*)m_KbdShMem->pData;
				m_KeyboardHook = CKeyboardHook.Install(m_hInst, m_pkbdbuf);
			}
		}
		else if (bEnable == 0 && m_KeyboardHook != null)
		{
			CKeyboardHook.Remove(m_KeyboardHook);
			CSharedMemory.Destroy(m_KbdShMem);
			m_KeyboardHook = null;
			m_KbdShMem = null;
			m_pkbdbuf = null;
		}
	}

	/// <summary>
	/// Shows the tray icon for the wrapper's state, adding it the first time.
	/// </summary>
	protected void EnableTrayIcon(int bEnable)
	{
		NOTIFYICONDATAW nid = TrayIconData(bEnable);
		if (NativeMethods.Shell_NotifyIconW(NIM_MODIFY, &nid) == 0)
		{
			NativeMethods.Shell_NotifyIconW(NIM_ADD, &nid);
		}
	}

	private NOTIFYICONDATAW TrayIconData(int bEnable)
	{
		NOTIFYICONDATAW nid = new NOTIFYICONDATAW();
		nid.cbSize = (uint)sizeof(NOTIFYICONDATAW);
		nid.hWnd = m_hWnd;
		nid.uID = 1;
		nid.uFlags = NIF_MESSAGE | NIF_ICON | NIF_TIP;
		nid.uCallbackMessage = m_uUIEvent;
		nid.hIcon = bEnable != 0 ? m_IconEnabled : m_IconDisabled;
		string tip = bEnable != 0 ? "obtaVio stereo: on" : "obtaVio stereo: off";
		for (int i = 0; i < tip.Length; ++i)
		{
			nid.szTip[i] = tip[i];
		}
		return nid;
	}

	/// <summary>
	/// Runs the stereo configuration page modally, opening on page uPage. After OK a running
	/// wrapper gets the new ASD info through its shared memory.
	/// </summary>
	protected void ExecConfigDialog(HWND__* hParentWnd, uint uPage)
	{
		CConfigDialogClient.l_pClient = new CConfigDialogClient_obtaVio(m_VextCntl);
		if (NativeMethods.DialogBoxParamW(m_hInst, (char*)IDD_PARAM, hParentWnd, ParamDlgProcRedir, uPage) == (long)IDOK
			&& m_bWrapperEnabled != 0)
		{
			InstallCntlShMem(1);
		}
	}

	protected int ParamDlgProc(HWND__* hWnd, uint message, ulong wParam, long lParam)
	{
		if (message == WM_INITDIALOG)
		{
			CConfigDialogClient.l_pClient.InitControls(hWnd);
			return 1;
		}
		if (message != WM_COMMAND)
		{
			return 0;
		}
		if ((wParam & 0xFFFF) == IDOK)
		{
			CConfigDialogClient.l_pClient.ApplyChanges(hWnd);
		}
		else if ((wParam & 0xFFFF) != IDCANCEL)
		{
			CConfigDialogClient.l_pClient.HandleCommand(hWnd, wParam);
		}
		return EndOnOkOrCancel(hWnd, message, wParam);
	}

	/// <summary>
	/// The keyboard hook is paused while the hotkeys dialog is open.
	/// </summary>
	protected int HotkeysDlgProc(HWND__* hWnd, uint message, ulong wParam, long lParam)
	{
		if (message == WM_INITDIALOG)
		{
			TempEnableWrapper(0);
		}
		else if (message == WM_COMMAND && ((wParam & 0xFFFF) == IDOK || (wParam & 0xFFFF) == IDCANCEL))
		{
			TempEnableWrapper(m_bWrapperEnabled);
		}
		return EndOnOkOrCancel(hWnd, message, wParam);
	}

	protected int AboutDlgProc(HWND__* hWnd, uint message, ulong wParam, long lParam)
	{
		return EndOnOkOrCancel(hWnd, message, wParam);
	}

	/// <summary>
	/// Shows the ASD info: the vendor id and the output device id.
	/// </summary>
	protected int OpenASDDlgProc(HWND__* hWnd, uint message, ulong wParam, long lParam)
	{
		if (message == WM_INITDIALOG)
		{
			NativeMethods.SetDlgItemInt(hWnd, IDC_ASD_VENDOR, m_VextCntl.GetVendorID(), 0);
			NativeMethods.SetDlgItemInt(hWnd, IDC_ASD_OUTDEV, m_VextCntl.GetOutDevID(), 0);
		}
		return EndOnOkOrCancel(hWnd, message, wParam);
	}

	protected int StartupDlgProc(HWND__* hWnd, uint message, ulong wParam, long lParam)
	{
		if (message == WM_INITDIALOG)
		{
			NativeMethods.SendDlgItemMessageW(hWnd, IDC_SPLASH, STM_SETIMAGE, IMAGE_BITMAP, (long)m_hSplashBmp);
		}
		return EndOnOkOrCancel(hWnd, message, wParam);
	}

	private static int EndOnOkOrCancel(HWND__* hWnd, uint message, ulong wParam)
	{
		if (message == WM_INITDIALOG)
		{
			return 1;
		}
		if (message == WM_COMMAND && ((wParam & 0xFFFF) == IDOK || (wParam & 0xFFFF) == IDCANCEL))
		{
			NativeMethods.EndDialog(hWnd, (long)(wParam & 0xFFFF));
			return 1;
		}
		return 0;
	}
}
