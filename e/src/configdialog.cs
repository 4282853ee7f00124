/*
 * Drives a settings dialog for stereo output. An abstract client base declares the init, command
 * and apply hooks, plus overloads that pass 0u as the last argument to the combo and button
 * helpers. StereoFlipMode records one selectable output mode. The obtaVio client keeps a table of
 * those records and uses it to decide which alternate-display controls can be used. When any combo
 * box selection changes, HandleCommand calls EnableControls. EnableControls reads the chosen
 * entry's item data, looks that entry up in StereoFlipModeList, and sets the three
 * alternate-display controls from its mode bits, its output device and the alternate display
 * combo's index.
 */
using System;

////////////////////////////////////////////////////////////////////////////////
// Config dialog client stuff

public abstract partial class CConfigDialogClient
{
	public static CConfigDialogClient l_pClient = null;

	public CConfigDialogClient()
	{
	}

	public abstract unsafe void InitControls(HWND__* hWnd);
	public abstract unsafe void HandleCommand(HWND__* hWnd, ulong wParam);
	public abstract unsafe void ApplyChanges(HWND__* hWnd);

	public static unsafe void CB_Setup(HWND__* hParentWnd, int id, char* szBaseKey, char* szRegKey, int nAdd, char** pszAdd)
	{
		CB_Setup(hParentWnd, id, szBaseKey, szRegKey, nAdd, pszAdd, 0u);
	}

	public static unsafe uint CB_Read(HWND__* hParentWnd, int id, char* szBaseKey, char* szRegKey)
	{
		return CB_Read(hParentWnd, id, szBaseKey, szRegKey, 0u);
	}

	public static unsafe void BM_Setup(HWND__* hParentWnd, int id, char* szBaseKey, char* szRegKey)
	{
		BM_Setup(hParentWnd, id, szBaseKey, szRegKey, 0u);
	}
}

public class StereoFlipMode
{
	public unsafe char* descr;
	public uint outdev;
	public uint outdevId;
	public uint mode;
	public Obtavio.Licensing.Attribute licensecheck;

	/// <summary>
	/// Stores the arguments as given; descr keeps the caller's pointer.
	/// </summary>
	public unsafe StereoFlipMode(char* _desc, uint _outdev, uint _outdevId, uint _mode, Obtavio.Licensing.Attribute _licensecheck)
	{
		descr = _desc;
		outdev = _outdev;
		outdevId = _outdevId;
		mode = _mode;
		licensecheck = _licensecheck;
	}
}

public partial class CConfigDialogClient_obtaVio : CConfigDialogClient
{
	private const int IDC_COMBO2 = 10504;
	private const int IDC_3D_INFO = 1004;
	private const int IDC_3D_ALT_DISPLAY_SELECTION = 1011;
	private const int IDC_3D_ALT_SWAP_EYES = 1010;
	private const int IDC_3D_ALT_ANASPEC_CORRECT = 1009;

	private const uint CB_GETCURSEL = 0x0147;
	private const uint CB_SETCURSEL = 0x014E;
	private const uint CB_GETITEMDATA = 0x0150;
	private const ushort CBN_SELCHANGE = 1;

	private CObtaVioVextCntl m_pVextCntl;
	private StereoFlipMode[] StereoFlipModeList;

	private unsafe void EnableControls(HWND__* hWnd)
	{
		uint resId, driver, stereoMode;

		// The combo's current index is turned into its item data, and that value is what indexes
		// StereoFlipModeList.
		resId = (uint) NativeMethods.SendDlgItemMessageW(hWnd, IDC_COMBO2, CB_GETCURSEL, 0, 0);
		resId = (uint) NativeMethods.SendDlgItemMessageW(hWnd, IDC_COMBO2, CB_GETITEMDATA, resId, 0);

		driver = (uint) NativeMethods.SendDlgItemMessageW(hWnd, IDC_3D_ALT_DISPLAY_SELECTION, CB_GETCURSEL, 0, 0);

		HWND__* hAltDisplaySelection = NativeMethods.GetDlgItem(hWnd, IDC_3D_ALT_DISPLAY_SELECTION);
		HWND__* hAltSwapEyes = NativeMethods.GetDlgItem(hWnd, IDC_3D_ALT_SWAP_EYES);
		HWND__* hAltAnaCorrect = NativeMethods.GetDlgItem(hWnd, IDC_3D_ALT_ANASPEC_CORRECT);

		// An item data value at or past the end of the list falls back to entry 0, so the list
		// must hold at least one entry.
		StereoFlipMode cl = StereoFlipModeList[resId < (uint) StereoFlipModeList.Length ? resId : 0];
		stereoMode = cl.mode;

		// Bit 2 is tested first, so mode 6 takes this branch rather than the bit 4 branch.
		if ((stereoMode & 2u) != 0)
		{
			NativeMethods.EnableWindow(hAltDisplaySelection, 1);

			// The swap and correction controls only make sense once an alternate display other
			// than index 0 is chosen.
			if (driver != 0)
			{
				NativeMethods.EnableWindow(hAltSwapEyes, 1);
				NativeMethods.EnableWindow(hAltAnaCorrect, 1);
			}
			else
			{
				NativeMethods.EnableWindow(hAltSwapEyes, 0);
				NativeMethods.EnableWindow(hAltAnaCorrect, 0);
			}
		}
		else if ((stereoMode & 4u) != 0)
		{
			// Bit 4 forces the alternate display combo to index 1 and locks it, which is why the
			// other two controls are always enabled here.
			NativeMethods.SendMessageW(hAltDisplaySelection, CB_SETCURSEL, 1, 0);
			NativeMethods.EnableWindow(hAltDisplaySelection, 0);
			NativeMethods.EnableWindow(hAltSwapEyes, 1);
			NativeMethods.EnableWindow(hAltAnaCorrect, 1);
		}
		else if (cl.outdev == 2u)
		{
			NativeMethods.EnableWindow(hAltDisplaySelection, 1);
			if (driver != 0 )
			{
				NativeMethods.EnableWindow(hAltSwapEyes, 1);
				NativeMethods.EnableWindow(hAltAnaCorrect, 1);
			}
			else
			{
				NativeMethods.EnableWindow(hAltSwapEyes, 0);
				NativeMethods.EnableWindow(hAltAnaCorrect, 0);
			}
		}
		else
		{
			NativeMethods.EnableWindow(hAltDisplaySelection, 0);
			NativeMethods.EnableWindow(hAltSwapEyes, 0);
			NativeMethods.EnableWindow(hAltAnaCorrect, 0);
		}
		// Keeps this object reachable until the native calls above have returned.
		GC.KeepAlive(this);
	}

	public override unsafe void HandleCommand(HWND__* hWnd, ulong wParam)
	{
		// WM_COMMAND packs the notification code in the high word and the control id in the low
		// word.
		ushort notificationCode = (ushort)(wParam >> 16);
		int id = (ushort)wParam;

		if (notificationCode == CBN_SELCHANGE && id == IDC_COMBO2)
		{
			uint resId = (uint) NativeMethods.SendDlgItemMessageW(hWnd, IDC_COMBO2, CB_GETCURSEL, 0, 0);
			resId = (uint) NativeMethods.SendDlgItemMessageW(hWnd, IDC_COMBO2, CB_GETITEMDATA, resId, 0);
		}
		// Any combo's selection change re-evaluates the controls, because both IDC_COMBO2 and the
		// alternate display combo feed EnableControls.
		if (notificationCode == CBN_SELCHANGE)
		{
			EnableControls(hWnd);
		}
		// Tested for every notification code, not only selection changes.
		if (id == IDC_3D_INFO)
		{
			NativeMethods.drivers_message();
		}
		GC.KeepAlive(this);
	}
}
