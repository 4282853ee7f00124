using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

////////////////////////////////////////////////////////////////////////////////
// Config dialog client: registry-backed controls and the obtaVio stereo page

public abstract partial class CConfigDialogClient
{
	private const uint CB_ADDSTRING = 0x0143;
	private const uint CB_GETCURSEL = 0x0147;
	private const uint CB_SETCURSEL = 0x014E;
	private const uint BM_GETCHECK = 0x00F0;
	private const uint BM_SETCHECK = 0x00F1;
	private const long CB_ERR = -1;

	/// <summary>
	/// Adds the nAdd strings to combo box id and selects the value stored under
	/// HKEY_CURRENT_USER\szBaseKey, value szRegKey, or def when none is stored.
	/// </summary>
	public static unsafe void CB_Setup(HWND__* hParentWnd, int id, char* szBaseKey, char* szRegKey, int nAdd, char** pszAdd, uint def)
	{
		for (int i = 0; i < nAdd; ++i)
		{
			NativeMethods.SendDlgItemMessageW(hParentWnd, id, CB_ADDSTRING, 0, (long)pszAdd[i]);
		}
		NativeMethods.SendDlgItemMessageW(hParentWnd, id, CB_SETCURSEL, RegRead(szBaseKey, szRegKey, def), 0);
	}

	/// <summary>
	/// Stores the combo box's selection, or def when nothing is selected, and returns it.
	/// </summary>
	public static unsafe uint CB_Read(HWND__* hParentWnd, int id, char* szBaseKey, char* szRegKey, uint def)
	{
		long selection = NativeMethods.SendDlgItemMessageW(hParentWnd, id, CB_GETCURSEL, 0, 0);
		uint value = selection == CB_ERR ? def : (uint)selection;
		RegWrite(szBaseKey, szRegKey, value);
		return value;
	}

	public static unsafe void BM_Setup(HWND__* hParentWnd, int id, char* szBaseKey, char* szRegKey, uint def)
	{
		NativeMethods.SendDlgItemMessageW(hParentWnd, id, BM_SETCHECK, RegRead(szBaseKey, szRegKey, def), 0);
	}

	/// <summary>
	/// Stores the check box's state and returns it.
	/// </summary>
	public static unsafe uint BM_Read(HWND__* hParentWnd, int id, char* szBaseKey, char* szRegKey)
	{
		uint value = (uint)NativeMethods.SendDlgItemMessageW(hParentWnd, id, BM_GETCHECK, 0, 0);
		RegWrite(szBaseKey, szRegKey, value);
		return value;
	}

	private static unsafe uint RegRead(char* szBaseKey, char* szRegKey, uint def)
	{
		using (RegistryKey key = Registry.CurrentUser.OpenSubKey(new string(szBaseKey)))
		{
			object value = key == null ? null : key.GetValue(new string(szRegKey));
			return value is int ? (uint)(int)value : def;
		}
	}

	private static unsafe void RegWrite(char* szBaseKey, char* szRegKey, uint value)
	{
		using (RegistryKey key = Registry.CurrentUser.CreateSubKey(new string(szBaseKey)))
		{
			key.SetValue(new string(szRegKey), (int)value, RegistryValueKind.DWord);
		}
	}
}

public unsafe partial class CConfigDialogClient_obtaVio
{
	private const uint CB_ADDSTRING = 0x0143;
	private const uint CB_SETITEMDATA = 0x0151;

	private static readonly char* s_szBaseKey = Text("Software\\obtaVio\\Stereo");
	private static readonly char* s_szAltDisplay = Text("AltDisplay");
	private static readonly char* s_szSwapEyes = Text("SwapEyes");
	private static readonly char* s_szAnaspecCorrect = Text("AnaspecCorrect");
	private static readonly char** s_pszAltDisplays = Texts("None", "Second display", "Third display");
	private static readonly char** s_pszModes = Texts("Anaglyph red/cyan", "Side by side", "Over/under",
		"Dual projector", "Second display, clone", "Page flipping (shutter glasses)");

	private static char* Text(string text)
	{
		return (char*)Marshal.StringToHGlobalUni(text);
	}

	private static char** Texts(params string[] texts)
	{
		char** pszTexts = (char**)Module1.@new((ulong)(texts.Length * sizeof(char*)));
		for (int i = 0; i < texts.Length; ++i)
		{
			pszTexts[i] = Text(texts[i]);
		}
		return pszTexts;
	}

	/// <summary>
	/// The output modes: description, output device, device id, mode bits and the licence attribute
	/// that gates the mode (none for the modes every licence has).
	/// </summary>
	public CConfigDialogClient_obtaVio(CObtaVioVextCntl pVextCntl)
	{
		m_pVextCntl = pVextCntl;
		StereoFlipModeList = new StereoFlipMode[]
		{
			new StereoFlipMode(s_pszModes[0], 0u, 0u, 0u, null),
			new StereoFlipMode(s_pszModes[1], 1u, 1u, 2u, null),
			new StereoFlipMode(s_pszModes[2], 1u, 2u, 2u, new Obtavio.Licensing.Attribute("OverUnder")),
			new StereoFlipMode(s_pszModes[3], 2u, 3u, 0u, new Obtavio.Licensing.Attribute("DualProjector")),
			new StereoFlipMode(s_pszModes[4], 1u, 4u, 4u, new Obtavio.Licensing.Attribute("CloneOutput")),
			new StereoFlipMode(s_pszModes[5], 0u, 5u, 0u, new Obtavio.Licensing.Attribute("PageFlipping")),
		};
	}

	/// <summary>
	/// Lists the modes that the licence allows (item data = index in StereoFlipModeList) and selects
	/// the current output device's, then sets the other controls from the registry.
	/// </summary>
	public override void InitControls(HWND__* hWnd)
	{
		uint outDevId = m_pVextCntl.GetOutDevID();
		for (int i = 0; i < StereoFlipModeList.Length; ++i)
		{
			StereoFlipMode mode = StereoFlipModeList[i];
			if (mode.licensecheck != null && !CMain.CheckAttribute(mode.licensecheck))
			{
				continue;
			}
			long index = NativeMethods.SendDlgItemMessageW(hWnd, IDC_COMBO2, CB_ADDSTRING, 0, (long)mode.descr);
			NativeMethods.SendDlgItemMessageW(hWnd, IDC_COMBO2, CB_SETITEMDATA, (ulong)index, i);
			if (mode.outdevId == outDevId)
			{
				NativeMethods.SendDlgItemMessageW(hWnd, IDC_COMBO2, CB_SETCURSEL, (ulong)index, 0);
			}
		}
		CB_Setup(hWnd, IDC_3D_ALT_DISPLAY_SELECTION, s_szBaseKey, s_szAltDisplay, 3, s_pszAltDisplays);
		BM_Setup(hWnd, IDC_3D_ALT_SWAP_EYES, s_szBaseKey, s_szSwapEyes);
		BM_Setup(hWnd, IDC_3D_ALT_ANASPEC_CORRECT, s_szBaseKey, s_szAnaspecCorrect);
		EnableControls(hWnd);
	}

	/// <summary>
	/// Sets the chosen mode's device id as the output device and stores the other controls.
	/// </summary>
	public override void ApplyChanges(HWND__* hWnd)
	{
		uint resId = (uint)NativeMethods.SendDlgItemMessageW(hWnd, IDC_COMBO2, CB_GETCURSEL, 0, 0);
		resId = (uint)NativeMethods.SendDlgItemMessageW(hWnd, IDC_COMBO2, CB_GETITEMDATA, resId, 0);
		m_pVextCntl.SetOutDevID(StereoFlipModeList[resId < (uint)StereoFlipModeList.Length ? resId : 0].outdevId);
		CB_Read(hWnd, IDC_3D_ALT_DISPLAY_SELECTION, s_szBaseKey, s_szAltDisplay);
		BM_Read(hWnd, IDC_3D_ALT_SWAP_EYES, s_szBaseKey, s_szSwapEyes);
		BM_Read(hWnd, IDC_3D_ALT_ANASPEC_CORRECT, s_szBaseKey, s_szAnaspecCorrect);
	}
}
