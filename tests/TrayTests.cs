using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Microsoft.Win32;
using Xunit;

/// <summary>
/// The tray controller e, started through CMain.Main on its own thread, on the Windows API
/// stand-in; the test plays the person at the screen. Each test ends TheMain as a second start
/// would, then disposes it as the exit would.
/// </summary>
public unsafe class TrayTests : IDisposable
{
   readonly StringWriter screen = new StringWriter();
   readonly TextWriter console = Console.Out;
   Thread ui;
   int exitCode = -1;

   public TrayTests()
   {
      Console.SetOut(screen);
   }

   public void Dispose()
   {
      if (ui != null)
      {
         if (ui.IsAlive)
         {
            // Ends the message loop the way a second start does before TheMain is disposed.
            SignalTermination();
            ui.Join(10000);
         }
         CMain.TheMain.Dispose();
      }
      // Cleared so a later test does not answer menus or dialogs with this test's callbacks.
      NativeMethods.MenuUser = null;
      NativeMethods.DialogUser = null;
      Console.SetOut(console);
   }

   void Start()
   {
      // A background thread lets the test host exit even if Main never returns.
      ui = new Thread(() => exitCode = CMain.Main()) { IsBackground = true };
      ui.Start();
      // Waits at most 200 × 50 ms = 10 s for Main to put up its tray icon.
      for (int wait = 0; wait < 200 && NativeMethods.TrayIcon == null; ++wait)
      {
         Thread.Sleep(50);
      }
      Assert.True(NativeMethods.TrayIcon != null);
   }

   /// <summary>What a second start does: it signals the named termination event.</summary>
   static void SignalTermination()
   {
      fixed (char* name = "obtaVioStereoTerminate")
      {
         // The same name opens the event the running controller waits on.
         void* termEvent = Module1.CreateEventW(null, 0, 0, name);
         Module1.SetEvent(termEvent);
         Module1.CloseHandle(termEvent);
      }
   }

   static FieldInfo Member(string name)
   {
      return typeof(CMain).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
   }

   static object Field(string name)
   {
      return Member(name).GetValue(CMain.TheMain);
   }

   /// <summary>The tray icon for a resource id of CMain's: 110 on, 111 off.</summary>
   static void* Icon(int id)
   {
      // A small id cast to a pointer names an integer resource.
      return Module1.LoadIconW(Module1.GetModuleHandleW(null), (char*)id);
   }

   /// <summary>Opens shared memory as the wrapper would: an int in it, and whether it was there
   /// already.</summary>
   static int SharedInt(string name, int index, out bool existed)
   {
      fixed (char* szName = name)
      {
         // (void*)-1 asks for memory backed by the paging file; 0x04 is read/write and 64 bytes
         // hold ints 0 to 15.
         void* mapping = Module1.CreateFileMappingW((void*)-1, null, 0x04, 0, 64, szName);
         // GetLastError must be read straight after CreateFileMappingW; 183 (ERROR_ALREADY_EXISTS)
         // means the wrapper or controller made this memory first.
         existed = Module1.GetLastError() == 183;
         // 0xF001F maps the view with full access; index counts ints, so index 1 reads bytes 4 to
         // 7.
         int value = ((int*)Module1.MapViewOfFile(mapping, 0xF001F, 0, 0, 0))[index];
         Module1.CloseHandle(mapping);
         return value;
      }
   }

   static void Call(string method, params object[] arguments)
   {
      typeof(CMain).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(CMain.TheMain, arguments);
   }

   static void ChooseFromTrayMenu(string item)
   {
      // Single throws unless exactly one menu item ends with the given text.
      NativeMethods.MenuUser = items => items.Single(text => text.EndsWith(item));
      NativeMethods.ClickTrayIcon();
   }

   static void Press(HWND__* hDlg, ulong id)
   {
      // 0x0111 is WM_COMMAND; the control id goes in wParam.
      NativeMethods.SendMessageW(hDlg, 0x0111, id, 0);
   }

   /// <summary>Selects an item of a combo box, which then tells the dialog (CBN_SELCHANGE).</summary>
   static void Select(HWND__* hDlg, int id, ulong index)
   {
      NativeMethods.SendDlgItemMessageW(hDlg, id, 0x014E, index, 0);
      // CB_SETCURSEL alone does not notify the dialog, so WM_COMMAND carries CBN_SELCHANGE (1) in
      // the high word and the control id in the low word.
      Press(hDlg, (1ul << 16) | (ulong)id);
   }

   static string Control(HWND__* hDlg, string name, int id, uint getMessage)
   {
      // Reads the selection (CB_GETCURSEL) or check state (BM_GETCHECK) with getMessage.
      return name + " " + NativeMethods.SendDlgItemMessageW(hDlg, id, getMessage, 0, 0)
         + (NativeMethods.IsWindowEnabled(NativeMethods.GetDlgItem(hDlg, id)) != 0 ? " on" : " off");
   }

   /// <summary>What the configuration page shows: the modes listed, then each control's selection
   /// or check and whether it is enabled.</summary>
   static string ConfigPage(HWND__* hDlg)
   {
      // Each mode name must fit in 64 chars; items are counted with CB_GETCOUNT and read with
      // CB_GETLBTEXT.
      char* text = stackalloc char[64];
      List<string> modes = new List<string>();
      for (ulong i = 0; i < (ulong)NativeMethods.SendDlgItemMessageW(hDlg, 10504, 0x0146, 0, 0); ++i)
      {
         NativeMethods.SendDlgItemMessageW(hDlg, 10504, 0x0148, i, (long)text);
         modes.Add(new string(text));
      }
      return string.Join(", ", modes) + ": " + Control(hDlg, "mode", 10504, 0x0147) + ", "
         + Control(hDlg, "display", 1011, 0x0147) + ", " + Control(hDlg, "swap", 1010, 0x00F0) + ", "
         + Control(hDlg, "aspect", 1009, 0x00F0);
   }

   [Fact]
   public void StartKeepsTheWrapperOffUnderTheRefusedLicenceAndRuns()
   {
      Start();
      Assert.False((bool)Field("m_validLicense"));
      Assert.Equal(0, Field("m_bWrapperEnabled"));
      Assert.True(NativeMethods.TrayIcon == Icon(111));
      Assert.Contains("tip: obtaVio stereo: off", screen.ToString());
      // A Join that times out shows the message loop is still running.
      Assert.False(ui.Join(500));
   }

   [Fact]
   public void SecondStartEndsTheFirstAndItself()
   {
      Start();
      Process second = Process.Start(new ProcessStartInfo("mono", "\"" + typeof(CMain).Assembly.Location + "\"") { UseShellExecute = false });
      Assert.True(second.WaitForExit(20000));
      Assert.Equal(0, second.ExitCode);
      Assert.True(ui.Join(20000));
      Assert.Equal(0, exitCode);
      Assert.True(NativeMethods.TrayIcon == null);
   }

   [Fact]
   public void WrapperSwitchFollowsTheLicenceAndTheSharedMemory()
   {
      // While an event holds its name, the control shared memory cannot be made.
      void* holder;
      fixed (char* name = "obtaVioStereoCntl")
      {
         holder = Module1.CreateEventW(null, 0, 0, name);
      }
      Start();
      // Forced on so the menu choice asks to switch off; while the name is held the state stays
      // on.
      Member("m_bWrapperEnabled").SetValue(CMain.TheMain, 1);
      ChooseFromTrayMenu("Stereo wrapper on");
      Assert.Equal(1, Field("m_bWrapperEnabled"));
      Assert.True(NativeMethods.TrayIcon == Icon(110));

      Module1.CloseHandle(holder);
      ChooseFromTrayMenu("Stereo wrapper on");
      Assert.Equal(0, Field("m_bWrapperEnabled"));
      Assert.True(NativeMethods.TrayIcon == Icon(111));

      // Switching on is refused by the licence.
      bool existed;
      ChooseFromTrayMenu("Stereo wrapper on");
      Assert.Equal(0, Field("m_bWrapperEnabled"));
      // Switching off leaves the control memory in place with 0 at index 0.
      Assert.Equal(0, SharedInt("obtaVioStereoCntl", 0, out existed));
      Assert.True(existed);

      // The keyboard hook's key ring is there exactly while the hook is.
      Call("TempEnableWrapper", 1);
      SharedInt("obtaVioStereoKbd", 0, out existed);
      Assert.True(existed);
      Assert.Equal(0, Field("m_bWrapperEnabled"));
      Assert.Equal(0, SharedInt("obtaVioStereoCntl", 0, out existed));
      Call("TempEnableWrapper", 0);
      SharedInt("obtaVioStereoKbd", 0, out existed);
      Assert.False(existed);
   }

   [Fact]
   public void ExitRunsTheRegisteredHandlersLastFirst()
   {
      List<string> order = new List<string>();
      // Registered before Start, so it runs after TheMain's Dispose and sees IsFirstInstance
      // false.
      e.ModuleUninitializer._ModuleUninitializer.AddHandler(delegate { order.Add("before " + CMain.TheMain.IsFirstInstance()); });
      Start();
      e.ModuleUninitializer._ModuleUninitializer.AddHandler(delegate { order.Add("after " + CMain.TheMain.IsFirstInstance()); });
      SignalTermination();
      Assert.True(ui.Join(10000));

      // What the exit runs: TheMain's Dispose, registered by Main, lies between the two.
      typeof(e.ModuleUninitializer).GetMethod("SingletonDomainUnload", BindingFlags.Instance | BindingFlags.NonPublic)
         .Invoke(e.ModuleUninitializer._ModuleUninitializer, new object[] { null, EventArgs.Empty });
      // Handlers run last registered first.
      Assert.Equal(new List<string> { "after True", "before False" }, order);
   }

   [Fact]
   public void FailedStartReportShowsBothFailuresAndSurvivesSerialization()
   {
      e.ModuleLoadExceptionHandlerException report = new e.ModuleLoadExceptionHandlerException(
         e.ModuleLoadException.Nested, new InvalidOperationException("primary failure"), new IOException("cleanup failure"));
      MemoryStream stream = new MemoryStream();
      new BinaryFormatter().Serialize(stream, report);
      stream.Position = 0;
      e.ModuleLoadExceptionHandlerException copy = (e.ModuleLoadExceptionHandlerException)new BinaryFormatter().Deserialize(stream);

      Assert.IsType<IOException>(copy.NestedException);
      string text = copy.ToString();
      Assert.Contains(e.ModuleLoadException.Nested, text);
      // The primary failure must come before the cleanup failure in the report.
      Assert.True(text.IndexOf("primary failure") < text.IndexOf("cleanup failure"));
   }

   [Fact]
   public void ConfigurationOffersTheLicensedModesAndKeepsWhatOkStores()
   {
      // Passing false makes the delete quiet when the key is absent, so the first page shows
      // defaults.
      Registry.CurrentUser.DeleteSubKeyTree(@"Software\obtaVio\Stereo", false);
      Start();
      List<string> pages = new List<string>();
      NativeMethods.DialogUser = (hDlg, id) =>
      {
         pages.Add(ConfigPage(hDlg));
         Select(hDlg, 10504, 1);
         pages.Add(ConfigPage(hDlg));
         Select(hDlg, 1011, 2);
         // 0x00F1 is BM_SETCHECK with 1 for checked; unlike the combo boxes it sends no
         // notification.
         NativeMethods.SendDlgItemMessageW(hDlg, 1010, 0x00F1, 1, 0);
         pages.Add(ConfigPage(hDlg));
         Press(hDlg, 1004);
         // 1 is IDOK, which stores the choices.
         Press(hDlg, 1);
      };
      // A running wrapper gets the chosen device through its shared memory.
      Member("m_bWrapperEnabled").SetValue(CMain.TheMain, 1);
      ChooseFromTrayMenu("Configuration...");
      // Off again, so the later dialogs run without a wrapper.
      Member("m_bWrapperEnabled").SetValue(CMain.TheMain, 0);
      NativeMethods.DialogUser = (hDlg, id) =>
      {
         pages.Add(ConfigPage(hDlg));
         Select(hDlg, 10504, 0);
         pages.Add(ConfigPage(hDlg));
         // 2 is IDCANCEL, so mode 0 is dropped and the third opening shows the stored choice
         // again.
         Press(hDlg, 2);
      };
      ChooseFromTrayMenu("Configuration...");
      NativeMethods.DialogUser = (hDlg, id) => pages.Add(ConfigPage(hDlg));
      ChooseFromTrayMenu("Configuration...");

      string modes = "Anaglyph red/cyan, Side by side: ";
      string chosen = modes + "mode 1 on, display 2 on, swap 1 on, aspect 0 on";
      Assert.Equal(new List<string>
      {
         modes + "mode 0 on, display 0 off, swap 0 off, aspect 0 off",
         modes + "mode 1 on, display 0 on, swap 0 off, aspect 0 off",
         chosen,
         chosen,
         modes + "mode 0 on, display 2 off, swap 1 off, aspect 0 off",
         chosen,
      }, pages);
      Assert.Contains("message box: obtaVio stereo driver: No stereo driver", screen.ToString());
      bool existed;
      Assert.Equal(1, SharedInt("obtaVioStereoCntl", 1, out existed));
      using (RegistryKey stored = Registry.CurrentUser.OpenSubKey(@"Software\obtaVio\Stereo"))
      {
         // Stored values 2, 1, 0 match display 2, swap 1 and aspect 0 of the chosen page.
         Assert.Equal(new object[] { 2, 1, 0 }, new[] { "AltDisplay", "SwapEyes", "AnaspecCorrect" }.Select(name => stored.GetValue(name)));
      }
      Registry.CurrentUser.DeleteSubKeyTree(@"Software\obtaVio\Stereo", false);
   }

   [Fact]
   public void HotkeysDialogPausesTheKeyboardHookWhileOpen()
   {
      Start();
      Member("m_bWrapperEnabled").SetValue(CMain.TheMain, 1);
      Call("TempEnableWrapper", 1);
      bool hookWhileOpen = true;
      // Records whether the key ring exists while the dialog is open.
      NativeMethods.DialogUser = (hDlg, id) => SharedInt("obtaVioStereoKbd", 0, out hookWhileOpen);
      ChooseFromTrayMenu("Hotkeys...");
      Assert.False(hookWhileOpen);
      bool hookAfter;
      SharedInt("obtaVioStereoKbd", 0, out hookAfter);
      Assert.True(hookAfter);
   }

   [Fact]
   public void StartupAboutAndOpenAsdDialogsShowAndClose()
   {
      List<string> seen = new List<string>();
      NativeMethods.DialogUser = (hDlg, id) =>
      {
         // 0x0173 is STM_GETIMAGE; control 1003 is read as unsigned with no success flag.
         seen.Add(id + " " + Module1.NameOf((void*)NativeMethods.SendDlgItemMessageW(hDlg, 1001, 0x0173, 0, 0))
            + " " + NativeMethods.GetDlgItemInt(hDlg, 1003, null, 0));
         Press(hDlg, 1);
      };
      Start();
      ChooseFromTrayMenu("About...");
      ChooseFromTrayMenu("Open ASD...");
      // Dialog 106 appears at start, before either menu choice.
      Assert.Equal(new List<string> { "106 bitmap #120 0", "104 none 0", "105 none 0" }, seen);
      Assert.Contains("dialog #105 ends with 1", screen.ToString());
   }
}
