// Stand-in for the Windows API that the tray controller e calls: there is no Windows here.
// Plain: handles index a table of small records in memory. A window is a record with its
// procedure, enabled state, text, image, check state and combo box items (text, item data,
// selection); its controls are made when first asked for. A message sent to a window reaches its
// procedure, on the window's own thread; a message loop ends on WM_QUIT. What Windows would show a
// person (dialogs, the tray icon and its tip, menus, message boxes) is written to standard output.
// The person is played by MenuUser and DialogUser, which a test or a run sets: with none, a popup
// menu returns no choice and a modal dialog ends with IDCANCEL. Named events reach across
// processes: the first to make a name listens on the loopback address at a port that comes from
// the name, and setting the event from another process connects there. Named events and file
// mappings share one namespace within a process, as in Windows.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

public struct HWND__ { }
public struct HICON__ { }
public struct HBITMAP__ { }
public struct HINSTANCE__ { }

internal unsafe struct tagMSG
{
	public HWND__* hwnd;
	public uint message;
	public ulong wParam;
	public long lParam;
}

internal unsafe struct NOTIFYICONDATAW
{
	public uint cbSize;
	public HWND__* hWnd;
	public uint uID;
	public uint uFlags;
	public uint uCallbackMessage;
	public HICON__* hIcon;
	public fixed char szTip[128];
}

internal unsafe delegate uint LPTHREAD_START_ROUTINE(void* lpThreadParameter);
internal unsafe delegate long HOOKPROC(int nCode, ulong wParam, long lParam);
internal unsafe delegate void DialogUserProc(HWND__* hDlg, int templateId);

internal static unsafe class Module1
{
	private const uint ERROR_ALREADY_EXISTS = 183;
	private const uint ERROR_INVALID_HANDLE = 6;

	private sealed class Resource { public string Name; }

	private class Named
	{
		public string Name;
		public int Refs = 1;
	}

	private sealed class KernelEvent : Named
	{
		public EventWaitHandle Signal;
		public int Port;
		public bool Remote;
		public TcpListener Listener;
	}

	private sealed class Mapping : Named
	{
		public IntPtr Memory;
	}

	private static readonly Dictionary<IntPtr, object> s_handles = new Dictionary<IntPtr, object>();
	private static readonly Dictionary<string, object> s_names = new Dictionary<string, object>();
	private static long s_next = 0x100;
	[ThreadStatic] private static uint s_lastError;

	internal static void* AddHandle(object item)
	{
		lock (s_handles)
		{
			IntPtr handle = (IntPtr)(s_next += 4);
			s_handles[handle] = item;
			return (void*)handle;
		}
	}

	internal static T Lookup<T>(void* handle) where T : class
	{
		lock (s_handles)
		{
			object item;
			return s_handles.TryGetValue((IntPtr)handle, out item) ? item as T : null;
		}
	}

	internal static void RemoveHandle(void* handle)
	{
		lock (s_handles) s_handles.Remove((IntPtr)handle);
	}

	public static uint GetLastError()
	{
		return s_lastError;
	}

	public static void* @new(ulong size)
	{
		byte* memory = (byte*)Marshal.AllocHGlobal((IntPtr)(long)size);
		for (ulong i = 0; i < size; ++i)
		{
			memory[i] = 0;
		}
		return memory;
	}

	public static void delete(void* p)
	{
		Marshal.FreeHGlobal((IntPtr)p);
	}

	public static HINSTANCE__* GetModuleHandleW(char* lpModuleName)
	{
		// Always 1 here, whatever name is passed. Windows returns the module's base address, or
		// null for a module that is not loaded.
		return (HINSTANCE__*)1;
	}

	// The program's resources are missing: an icon or bitmap is a placeholder named after its id,
	// the same handle for the same id, and no string can be loaded.
	private static void* LoadResource(string kind, char* lpName)
	{
		string name = kind + " #" + (ulong)lpName;
		lock (s_names)
		{
			object handle;
			if (!s_names.TryGetValue(name, out handle))
			{
				s_names[name] = handle = (IntPtr)AddHandle(new Resource { Name = name });
			}
			return (void*)(IntPtr)handle;
		}
	}

	public static HICON__* LoadIconW(HINSTANCE__* hInstance, char* lpIconName)
	{
		return (HICON__*)LoadResource("icon", lpIconName);
	}

	public static HBITMAP__* LoadBitmapW(HINSTANCE__* hInstance, char* lpBitmapName)
	{
		return (HBITMAP__*)LoadResource("bitmap", lpBitmapName);
	}

	public static int LoadStringW(HINSTANCE__* hInstance, uint uID, char* lpBuffer, int cchBufferMax)
	{
		// Always 0 here, and the buffer is left untouched. Windows copies the string resource and
		// returns its length.
		return 0;
	}

	internal static string NameOf(void* handle)
	{
		Resource resource = Lookup<Resource>(handle);
		return resource == null ? "none" : resource.Name;
	}

	/// <summary>
	/// True when an object holds the name: then a new handle to it, or null when it is of another
	/// kind.
	/// </summary>
	private static bool OpenNamed<T>(string name, out void* handle) where T : Named
	{
		object existing;
		handle = null;
		if (name == null || !s_names.TryGetValue(name, out existing))
		{
			return false;
		}
		T same = existing as T;
		if (same == null)
		{
			s_lastError = ERROR_INVALID_HANDLE;
			return true;
		}
		++same.Refs;
		s_lastError = ERROR_ALREADY_EXISTS;
		handle = AddHandle(same);
		return true;
	}

	public static void* CreateEventW(void* lpEventAttributes, int bManualReset, int bInitialState, char* lpName)
	{
		string name = lpName == null ? null : new string(lpName);
		lock (s_names)
		{
			void* opened;
			if (OpenNamed<KernelEvent>(name, out opened))
			{
				return opened;
			}
			KernelEvent created = new KernelEvent
			{
				Signal = new EventWaitHandle(bInitialState != 0, bManualReset != 0 ? EventResetMode.ManualReset : EventResetMode.AutoReset),
				Name = name
			};
			s_lastError = 0;
			if (name != null)
			{
				created.Port = 20000 + (int)(Fnv(name) % 30000);
				try
				{
					created.Listener = new TcpListener(IPAddress.Loopback, created.Port);
					created.Listener.Start();
					new Thread(Listen) { IsBackground = true }.Start(created);
					s_names[name] = created;
				}
				catch (SocketException)
				{
					// Another process made the event first.
					created.Remote = true;
					s_lastError = ERROR_ALREADY_EXISTS;
				}
			}
			return AddHandle(created);
		}
	}

	private static uint Fnv(string name)
	{
		uint hash = 2166136261;
		foreach (char c in name)
		{
			hash = (hash ^ c) * 16777619;
		}
		return hash;
	}

	private static void Listen(object state)
	{
		KernelEvent owner = (KernelEvent)state;
		try
		{
			while (true)
			{
				using (TcpClient client = owner.Listener.AcceptTcpClient())
				{
					// The setter closes first, after its one byte.
					client.GetStream().Read(new byte[1], 0, 1);
				}
				owner.Signal.Set();
			}
		}
		catch (Exception)
		{
			// The listener was stopped when the event was closed.
		}
	}

	public static int SetEvent(void* hEvent)
	{
		KernelEvent target = Lookup<KernelEvent>(hEvent);
		if (target == null)
		{
			return 0;
		}
		if (!target.Remote)
		{
			target.Signal.Set();
			return 1;
		}
		try
		{
			using (TcpClient client = new TcpClient())
			{
				client.Connect(IPAddress.Loopback, target.Port);
				client.GetStream().WriteByte(1);
			}
			return 1;
		}
		catch (SocketException)
		{
			return 0;
		}
	}

	public static uint WaitForSingleObject(void* hHandle, uint dwMilliseconds)
	{
		KernelEvent target = Lookup<KernelEvent>(hHandle);
		if (target == null)
		{
			// Only events can be waited on here, so a thread handle gives WAIT_FAILED; Windows
			// waits for the thread to end.
			return uint.MaxValue;
		}
		return target.Signal.WaitOne(dwMilliseconds == uint.MaxValue ? -1 : (int)dwMilliseconds) ? 0u : 0x102u;
	}

	public static int CloseHandle(void* hObject)
	{
		object item = Lookup<object>(hObject);
		if (item == null)
		{
			return 0;
		}
		RemoveHandle(hObject);
		lock (s_names)
		{
			Named named = item as Named;
			if (named == null || --named.Refs > 0)
			{
				return 1;
			}
			object holder;
			if (named.Name != null && s_names.TryGetValue(named.Name, out holder) && holder == named)
			{
				s_names.Remove(named.Name);
			}
			KernelEvent kernelEvent = item as KernelEvent;
			if (kernelEvent != null && kernelEvent.Listener != null)
			{
				kernelEvent.Listener.Stop();
			}
			Mapping mapping = item as Mapping;
			if (mapping != null)
			{
				Marshal.FreeHGlobal(mapping.Memory);
			}
		}
		return 1;
	}

	public static void* CreateThread(void* lpThreadAttributes, ulong dwStackSize, LPTHREAD_START_ROUTINE lpStartAddress, void* lpParameter, uint dwCreationFlags, uint* lpThreadId)
	{
		IntPtr parameter = (IntPtr)lpParameter;
		// Stack size and creation flags are ignored and lpThreadId is never written. Windows
		// honours CREATE_SUSPENDED and writes the id.
		Thread thread = new Thread(() => lpStartAddress((void*)parameter)) { IsBackground = true };
		thread.Start();
		return AddHandle(thread);
	}

	// Memory in this process only: there is no wrapper here to share it with.
	public static void* CreateFileMappingW(void* hFile, void* lpAttributes, uint flProtect, uint dwMaximumSizeHigh, uint dwMaximumSizeLow, char* lpName)
	{
		string name = lpName == null ? null : new string(lpName);
		lock (s_names)
		{
			void* opened;
			if (OpenNamed<Mapping>(name, out opened))
			{
				return opened;
			}
			Mapping created = new Mapping { Memory = (IntPtr)@new(dwMaximumSizeLow), Name = name };
			if (name != null)
			{
				s_names[name] = created;
			}
			s_lastError = 0;
			return AddHandle(created);
		}
	}

	public static void* MapViewOfFile(void* hFileMappingObject, uint dwDesiredAccess, uint dwFileOffsetHigh, uint dwFileOffsetLow, ulong dwNumberOfBytesToMap)
	{
		Mapping mapping = Lookup<Mapping>(hFileMappingObject);
		return mapping == null ? null : (byte*)mapping.Memory + dwFileOffsetLow;
	}

	public static int UnmapViewOfFile(void* lpBaseAddress)
	{
		// Does nothing here. In Windows the view is unmapped and its address stops being valid.
		return 1;
	}
}

internal static unsafe partial class NativeMethods
{
	private const uint WM_DESTROY = 0x0002;
	private const uint WM_COMMAND = 0x0111;
	private const uint WM_INITDIALOG = 0x0110;
	private const uint WM_QUIT = 0x0012;
	private const uint WM_RBUTTONUP = 0x0205;
	private const uint BM_GETCHECK = 0x00F0;
	private const uint BM_SETCHECK = 0x00F1;
	private const uint STM_SETIMAGE = 0x0172;
	private const uint STM_GETIMAGE = 0x0173;
	private const uint CB_ADDSTRING = 0x0143;
	private const uint CB_GETCOUNT = 0x0146;
	private const uint CB_GETCURSEL = 0x0147;
	private const uint CB_GETLBTEXT = 0x0148;
	private const uint CB_SETCURSEL = 0x014E;
	private const uint CB_GETITEMDATA = 0x0150;
	private const uint CB_SETITEMDATA = 0x0151;
	private const uint NIM_ADD = 0, NIM_MODIFY = 1, NIM_DELETE = 2;
	private const long IDCANCEL = 2;

	/// <summary>The person at the screen choosing from a popup menu: gets the item texts, returns
	/// the chosen one, or null for none.</summary>
	public static Func<string[], string> MenuUser;
	/// <summary>The person at the screen acting on a modal dialog once it is set up.</summary>
	public static DialogUserProc DialogUser;

	private sealed class Window
	{
		public DLGPROC Proc;
		public int Thread;
		public bool Enabled = true;
		public string Text = "";
		public long Image;
		public long Check;
		public int Selection = -1;
		public bool Ended;
		public long Result;
		public readonly List<KeyValuePair<string, long>> Items = new List<KeyValuePair<string, long>>();
		public readonly Dictionary<int, IntPtr> Controls = new Dictionary<int, IntPtr>();
	}

	private sealed class Message
	{
		public tagMSG Msg;
		public ManualResetEventSlim Done;
		public long Result;
	}

	private sealed class Menu
	{
		public readonly List<KeyValuePair<uint, string>> Items = new List<KeyValuePair<uint, string>>();
	}

	private sealed class Hook
	{
		public HOOKPROC Proc;
	}

	private static readonly ConcurrentDictionary<int, BlockingCollection<Message>> s_queues = new ConcurrentDictionary<int, BlockingCollection<Message>>();
	private static NOTIFYICONDATAW? s_tray;

	private static BlockingCollection<Message> QueueOf(int thread)
	{
		return s_queues.GetOrAdd(thread, key => new BlockingCollection<Message>());
	}

	private static void Show(string what)
	{
		Console.WriteLine("[windows] " + what);
	}

	private static HWND__* NewWindow(DLGPROC proc)
	{
		return (HWND__*)Module1.AddHandle(new Window { Proc = proc, Thread = System.Threading.Thread.CurrentThread.ManagedThreadId });
	}

	public static HWND__* GetDlgItem(HWND__* hDlg, int nIDDlgItem)
	{
		Window dialog = Module1.Lookup<Window>(hDlg);
		if (dialog == null)
		{
			return null;
		}
		lock (dialog.Controls)
		{
			IntPtr control;
			if (!dialog.Controls.TryGetValue(nIDDlgItem, out control))
			{
				// Any id gets a control here. Windows returns null for an id the dialog does not
				// have.
				dialog.Controls[nIDDlgItem] = control = (IntPtr)NewWindow(null);
			}
			return (HWND__*)control;
		}
	}

	public static long SendDlgItemMessageW(HWND__* hDlg, int nIDDlgItem, uint Msg, ulong wParam, long lParam)
	{
		return SendMessageW(GetDlgItem(hDlg, nIDDlgItem), Msg, wParam, lParam);
	}

	public static long SendMessageW(HWND__* hWnd, uint Msg, ulong wParam, long lParam)
	{
		Window window = Module1.Lookup<Window>(hWnd);
		if (window == null)
		{
			return 0;
		}
		if (window.Proc == null)
		{
			return ControlMessage(window, Msg, wParam, lParam);
		}
		if (window.Thread == System.Threading.Thread.CurrentThread.ManagedThreadId)
		{
			return window.Proc(hWnd, Msg, wParam, lParam);
		}
		// Another thread's window: its own thread runs the procedure from its message loop.
		Message sent = new Message { Msg = new tagMSG { hwnd = hWnd, message = Msg, wParam = wParam, lParam = lParam }, Done = new ManualResetEventSlim() };
		QueueOf(window.Thread).Add(sent);
		sent.Done.Wait();
		return sent.Result;
	}

	private static long ControlMessage(Window control, uint Msg, ulong wParam, long lParam)
	{
		lock (control)
		{
			switch (Msg)
			{
			case CB_ADDSTRING:
				control.Items.Add(new KeyValuePair<string, long>(new string((char*)lParam), 0));
				return control.Items.Count - 1;
			case CB_GETCOUNT:
				return control.Items.Count;
			case CB_GETCURSEL:
				return control.Selection;
			case CB_SETCURSEL:
				control.Selection = wParam < (ulong)control.Items.Count ? (int)wParam : -1;
				return control.Selection;
			case CB_GETLBTEXT:
			case CB_GETITEMDATA:
			case CB_SETITEMDATA:
				if (wParam >= (ulong)control.Items.Count)
				{
					return -1;
				}
				KeyValuePair<string, long> item = control.Items[(int)wParam];
				if (Msg == CB_SETITEMDATA)
				{
					control.Items[(int)wParam] = new KeyValuePair<string, long>(item.Key, lParam);
					return 1;
				}
				if (Msg == CB_GETITEMDATA)
				{
					return item.Value;
				}
				for (int i = 0; i <= item.Key.Length; ++i)
				{
					((char*)lParam)[i] = i < item.Key.Length ? item.Key[i] : '\0';
				}
				return item.Key.Length;
			case BM_GETCHECK:
				return control.Check;
			case BM_SETCHECK:
				control.Check = (long)wParam;
				return 0;
			case STM_SETIMAGE:
				long previous = control.Image;
				control.Image = lParam;
				return previous;
			case STM_GETIMAGE:
				return control.Image;
			}
			return 0;
		}
	}

	public static int EnableWindow(HWND__* hWnd, int bEnable)
	{
		Window window = Module1.Lookup<Window>(hWnd);
		if (window == null)
		{
			return 0;
		}
		int wasDisabled = window.Enabled ? 0 : 1;
		window.Enabled = bEnable != 0;
		return wasDisabled;
	}

	public static int IsWindowEnabled(HWND__* hWnd)
	{
		Window window = Module1.Lookup<Window>(hWnd);
		return window != null && window.Enabled ? 1 : 0;
	}

	public static int SetDlgItemInt(HWND__* hDlg, int nIDDlgItem, uint uValue, int bSigned)
	{
		Window control = Module1.Lookup<Window>(GetDlgItem(hDlg, nIDDlgItem));
		if (control == null)
		{
			return 0;
		}
		control.Text = bSigned != 0 ? ((int)uValue).ToString() : uValue.ToString();
		return 1;
	}

	public static uint GetDlgItemInt(HWND__* hDlg, int nIDDlgItem, int* lpTranslated, int bSigned)
	{
		Window control = Module1.Lookup<Window>(GetDlgItem(hDlg, nIDDlgItem));
		long value = 0;
		bool translated = control != null && long.TryParse(control.Text, out value);
		if (lpTranslated != null)
		{
			*lpTranslated = translated ? 1 : 0;
		}
		return (uint)value;
	}

	public static HWND__* CreateDialogParamW(HINSTANCE__* hInstance, char* lpTemplateName, HWND__* hWndParent, DLGPROC lpDialogFunc, long dwInitParam)
	{
		HWND__* hDlg = NewWindow(lpDialogFunc);
		lpDialogFunc(hDlg, WM_INITDIALOG, 0, dwInitParam);
		return hDlg;
	}

	public static long DialogBoxParamW(HINSTANCE__* hInstance, char* lpTemplateName, HWND__* hWndParent, DLGPROC lpDialogFunc, long dwInitParam)
	{
		int id = (int)(ulong)lpTemplateName;
		HWND__* hDlg = NewWindow(lpDialogFunc);
		Window dialog = Module1.Lookup<Window>(hDlg);
		Show("dialog #" + id + " opens");
		lpDialogFunc(hDlg, WM_INITDIALOG, 0, dwInitParam);
		if (!dialog.Ended && DialogUser != null)
		{
			DialogUser(hDlg, id);
		}
		if (!dialog.Ended)
		{
			// Nobody closed it: as Escape would, the dialog is cancelled.
			lpDialogFunc(hDlg, WM_COMMAND, (ulong)IDCANCEL, 0);
		}
		Module1.RemoveHandle(hDlg);
		Show("dialog #" + id + " ends with " + (dialog.Ended ? dialog.Result : IDCANCEL));
		return dialog.Ended ? dialog.Result : IDCANCEL;
	}

	public static int EndDialog(HWND__* hDlg, long nResult)
	{
		Window dialog = Module1.Lookup<Window>(hDlg);
		if (dialog == null)
		{
			return 0;
		}
		dialog.Ended = true;
		dialog.Result = nResult;
		return 1;
	}

	public static int DestroyWindow(HWND__* hWnd)
	{
		Window window = Module1.Lookup<Window>(hWnd);
		if (window == null)
		{
			return 0;
		}
		if (window.Proc != null)
		{
			window.Proc(hWnd, WM_DESTROY, 0, 0);
		}
		Module1.RemoveHandle(hWnd);
		return 1;
	}

	public static int GetMessageW(tagMSG* lpMsg, HWND__* hWnd, uint wMsgFilterMin, uint wMsgFilterMax)
	{
		BlockingCollection<Message> queue = QueueOf(System.Threading.Thread.CurrentThread.ManagedThreadId);
		while (true)
		{
			Message next = queue.Take();
			if (next.Done == null)
			{
				*lpMsg = next.Msg;
				return next.Msg.message == WM_QUIT ? 0 : 1;
			}
			Window window = Module1.Lookup<Window>(next.Msg.hwnd);
			next.Result = window == null ? 0 : window.Proc(next.Msg.hwnd, next.Msg.message, next.Msg.wParam, next.Msg.lParam);
			next.Done.Set();
		}
	}

	public static long DispatchMessageW(tagMSG* lpMsg)
	{
		Window window = Module1.Lookup<Window>(lpMsg->hwnd);
		return window == null || window.Proc == null ? 0 : window.Proc(lpMsg->hwnd, lpMsg->message, lpMsg->wParam, lpMsg->lParam);
	}

	public static void PostQuitMessage(int nExitCode)
	{
		QueueOf(System.Threading.Thread.CurrentThread.ManagedThreadId).Add(new Message { Msg = new tagMSG { message = WM_QUIT, wParam = (ulong)nExitCode } });
	}

	public static void CoUninitialize()
	{
	}

	public static void* CreatePopupMenu()
	{
		return Module1.AddHandle(new Menu());
	}

	public static int AppendMenuW(void* hMenu, uint uFlags, ulong uIDNewItem, char* lpNewItem)
	{
		Menu menu = Module1.Lookup<Menu>(hMenu);
		if (menu == null)
		{
			return 0;
		}
		// MF_CHECKED is 8.
		menu.Items.Add(new KeyValuePair<uint, string>((uint)uIDNewItem, ((uFlags & 8) != 0 ? "[x] " : "") + new string(lpNewItem)));
		return 1;
	}

	/// <summary>With TPM_RETURNCMD, as the program calls it: returns the chosen item's id.</summary>
	public static uint TrackPopupMenu(void* hMenu, uint uFlags, int x, int y, int nReserved, HWND__* hWnd, void* prcRect)
	{
		Menu menu = Module1.Lookup<Menu>(hMenu);
		if (menu == null)
		{
			return 0;
		}
		string[] texts = menu.Items.ConvertAll(item => item.Value).ToArray();
		Show("menu: " + string.Join(" | ", texts));
		string choice = MenuUser == null ? null : MenuUser(texts);
		int index = Array.IndexOf(texts, choice);
		return index < 0 ? 0 : menu.Items[index].Key;
	}

	public static int DestroyMenu(void* hMenu)
	{
		Module1.RemoveHandle(hMenu);
		return 1;
	}

	public static int Shell_NotifyIconW(uint dwMessage, NOTIFYICONDATAW* lpData)
	{
		if ((dwMessage == NIM_ADD) == s_tray.HasValue)
		{
			return 0;
		}
		if (dwMessage == NIM_DELETE)
		{
			s_tray = null;
			Show("tray icon removed");
			return 1;
		}
		s_tray = *lpData;
		Show("tray icon: " + Module1.NameOf(lpData->hIcon) + ", tip: " + new string(lpData->szTip));
		return 1;
	}

	/// <summary>The tray icon that is shown, or null.</summary>
	public static HICON__* TrayIcon
	{
		get { return s_tray.HasValue ? s_tray.Value.hIcon : null; }
	}

	/// <summary>The person at the screen clicking the tray icon with the right button.</summary>
	public static void ClickTrayIcon()
	{
		NOTIFYICONDATAW tray = s_tray.Value;
		SendMessageW(tray.hWnd, tray.uCallbackMessage, tray.uID, WM_RBUTTONUP);
	}

	public static int MessageBoxW(HWND__* hWnd, char* lpText, char* lpCaption, uint uType)
	{
		Show("message box: " + new string(lpCaption) + ": " + new string(lpText));
		// Always 1 (IDOK) here, whatever buttons uType asks for. Windows returns the button the
		// person pressed.
		return 1;
	}

	public static void* SetWindowsHookExW(int idHook, HOOKPROC lpfn, HINSTANCE__* hmod, uint dwThreadId)
	{
		// The procedure is kept but never called, and idHook and dwThreadId are ignored. Windows
		// calls it for the hooked events.
		return Module1.AddHandle(new Hook { Proc = lpfn });
	}

	public static int UnhookWindowsHookEx(void* hhk)
	{
		if (Module1.Lookup<Hook>(hhk) == null)
		{
			return 0;
		}
		Module1.RemoveHandle(hhk);
		return 1;
	}

	public static long CallNextHookEx(void* hhk, int nCode, ulong wParam, long lParam)
	{
		// Always 0 here. Windows passes the call to the next hook in the chain and returns its
		// result.
		return 0;
	}
}
