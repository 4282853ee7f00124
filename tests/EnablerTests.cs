using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using ObtaVio;
using Xunit;

/// <summary>
/// The Stereo Enabler's jobs, through MainDialog's own buttons, grid and dialogs. Each test writes
/// its own progDB.xml into the all-users data folder and puts back what was there.
/// </summary>
public class EnablerTests : IDisposable
{
   /// <summary>
   /// Every test reads and writes this one file, which the program itself uses, so xUnit running
   /// the tests of one class one at a time is what keeps them from clashing.
   /// </summary>
   static readonly string DbPath = Path.Combine(
      Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "obtavio", "progDB.xml");
   readonly string savedDb;
   // Under the home folder, as Mono's folder dialog reaches only folders there.
   readonly string root = Path.Combine(
      Environment.GetFolderPath(Environment.SpecialFolder.Personal), "enabler-" + Guid.NewGuid().ToString("N"));

   public EnablerTests()
   {
      Directory.CreateDirectory(Path.GetDirectoryName(DbPath));
      // The old content is kept for Dispose to put back, and the file is deleted so that each test
      // starts with no database.
      savedDb = File.Exists(DbPath) ? File.ReadAllText(DbPath) : null;
      File.Delete(DbPath);
      Directory.CreateDirectory(root);
   }

   public void Dispose()
   {
      if (savedDb != null)
      {
         File.WriteAllText(DbPath, savedDb);
      }
      else
      {
         File.Delete(DbPath);
      }
      Directory.Delete(root, true);
   }

   static void WriteDb(params string[] entries)
   {
      File.WriteAllText(DbPath, "<ProgramDataBase>" + string.Concat(entries) + "</ProgramDataBase>");
   }

   /// <summary>A progDB.xml entry for a folder, named after it.</summary>
   static string Entry(string path, string version = "Win32", string library = "OpenGL", bool enabled = false)
   {
      // A bool formats as "True" or "False", the same strings the asserts read back from the saved
      // file.
      return string.Format("<ProgramEntry Name=\"{0}.exe\" Path=\"{1}\" WindowsVersion=\"{2}\" GraphicAPI=\"{3}\" Enabled=\"{4}\" />",
         Path.GetFileName(path), path, version, library, enabled);
   }

   static XmlNodeList SavedEntries()
   {
      XmlDocument doc = new XmlDocument();
      doc.Load(DbPath);
      return doc.SelectNodes("//ProgramEntry");
   }

   string Folder(string name)
   {
      return Directory.CreateDirectory(Path.Combine(root, name)).FullName;
   }

   static MainDialog Open()
   {
      MainDialog dialog = new MainDialog();
      dialog.Show();
      // Runs the messages that Show queued, so the grid is filled before a test reads it.
      Application.DoEvents();
      return dialog;
   }

   static DataGridView Grid(MainDialog dialog)
   {
      // Found by the Name set in the designer, so renaming the control breaks every test.
      return (DataGridView)dialog.Controls["mData"];
   }

   static void Click(MainDialog dialog, string button)
   {
      ((Button)dialog.Controls[button]).PerformClick();
   }

   /// <summary>Raises the grid's content click on a cell, as a mouse click on its button does.</summary>
   static void ClickCell(MainDialog dialog, string column, int row)
   {
      DataGridView grid = Grid(dialog);
      // DataGridView offers no public way to raise CellContentClick, and the form handles clicks
      // on that event, not on CellClick.
      typeof(DataGridView).GetMethod("OnCellContentClick", BindingFlags.Instance | BindingFlags.NonPublic)
         .Invoke(grid, new object[] { new DataGridViewCellEventArgs(grid.Columns[column].Index, row) });
   }

   /// <summary>
   /// Makes a folder's files impossible to add or delete, as a locked library or missing write
   /// rights do on Windows: the immutable flag for root, the mode bits for other users.
   /// </summary>
   static void WriteProtect(string folder, bool on)
   {
      // Root ignores the mode bits, so the immutable flag is needed as well. chattr's errors are
      // dropped where it is missing or not allowed. Unlocking clears the flag first, because chmod
      // fails on an immutable folder.
      string command = on ? "chmod a-w \"{0}\"; chattr +i \"{0}\" 2>/dev/null" : "chattr -i \"{0}\" 2>/dev/null; chmod u+w \"{0}\"";
      // Waits so the protection is in place, or gone, before the next step runs.
      System.Diagnostics.Process.Start("bash", "-c '" + string.Format(command, folder) + "'").WaitForExit();
   }

   /// <summary>The stand-in library that enabling copies for a version and graphic library.</summary>
   static string StandIn(string version, string dll)
   {
      // The libraries are read from the test's output folder, under the version and then the file
      // name.
      return File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "talsalioStereoLibs", version, dll));
   }

   [Fact]
   public void StartShowsTheSavedEntries()
   {
      string a = Folder("A"), b = Folder("B");
      WriteDb(Entry(a), Entry(b, "Win64", "DirectX9"));
      using (MainDialog dialog = Open())
      {
         DataGridView grid = Grid(dialog);
         Assert.Equal(2, grid.RowCount);
         Assert.Equal(b, grid["Working Directory", 1].Value);
         Assert.Equal(ProgramEntry.GraphicalLibrary.DirectX9, grid["Graphic Library", 1].Value);
      }
      // With no database file the dialog opens with an empty grid, not an error.
      File.Delete(DbPath);
      using (MainDialog dialog = Open())
      {
         Assert.Equal(0, Grid(dialog).RowCount);
      }
   }

   [Fact]
   public void AddApplicationReadsTheImageAndRefusesASecondInTheSameFolder()
   {
      string folder = Folder("Game");
      string game = Path.Combine(folder, "game.exe"), tool = Path.Combine(folder, "tool.exe");
      // A 64-bit (PE32+) image whose import names d3d9.dll.
      byte[] image = new byte[0x200];
      // e_lfanew at 0x3C points to 0x80, where the "PE" signature starts. 0x98 is 0x80 + 4
      // signature bytes + 20 file-header bytes, the optional header's magic, and 0x020B there,
      // little-endian, marks PE32+.
      image[0] = (byte)'M'; image[1] = (byte)'Z'; image[0x3C] = 0x80;
      image[0x80] = (byte)'P'; image[0x81] = (byte)'E'; image[0x98] = 0x0B; image[0x99] = 0x02;
      System.Text.Encoding.ASCII.GetBytes("d3d9.dll").CopyTo(image, 0x100);
      File.WriteAllBytes(game, image);
      // tool.exe is not even an image, yet it is refused because game.exe is already enabled in
      // the same folder.
      File.WriteAllText(tool, "no image");
      using (MainDialog dialog = Open())
      using (DialogAnswers answers = new DialogAnswers(
         DialogAnswers.OpenFile(game),
         DialogAnswers.OpenFile(game), DialogAnswers.Reply(DialogResult.OK),
         DialogAnswers.OpenFile(tool), DialogAnswers.Reply(DialogResult.OK)))
      {
         Click(dialog, "mButtonAddApplication");
         XmlNode saved = SavedEntries().Cast<XmlNode>().Single();
         Assert.Equal("game.exe", saved.Attributes["Name"].Value);
         Assert.Equal(folder, saved.Attributes["Path"].Value);
         Assert.Equal("Win64", saved.Attributes["WindowsVersion"].Value);
         Assert.Equal("DirectX9", saved.Attributes["GraphicAPI"].Value);

         Click(dialog, "mButtonAddApplication");
         Click(dialog, "mButtonAddApplication");
         Assert.Equal(1, Grid(dialog).RowCount);
         Assert.Equal(1, SavedEntries().Count);
         Assert.Contains("already been added", answers.Messages[0]);
         Assert.Contains("already a stereo enabled application in the same directory", answers.Messages[1]);
      }
   }

   [Fact]
   public void VersionAndLibraryNarrowEachOther()
   {
      WriteDb(Entry(Folder("A")));
      using (MainDialog dialog = Open())
      {
         DataGridView grid = Grid(dialog);
         // Setting a cell raises CellValueChanged, which saves at once; the file is read back
         // without pressing Save and Close.
         grid["Application Version", 0].Value = ProgramEntry.OSVersion.Win64;
         Assert.Equal(new List<ProgramEntry.GraphicalLibrary> { ProgramEntry.GraphicalLibrary.OpenGL, ProgramEntry.GraphicalLibrary.DirectX9 },
            ((DataGridViewComboBoxCell)grid["Graphic Library", 0]).DataSource);
         Assert.Equal("Win64", SavedEntries()[0].Attributes["WindowsVersion"].Value);

         grid["Application Version", 0].Value = ProgramEntry.OSVersion.Win32;
         // DirectX8 leaves Win32 as the only version that can be chosen.
         grid["Graphic Library", 0].Value = ProgramEntry.GraphicalLibrary.DirectX8;
         Assert.Equal(new List<ProgramEntry.OSVersion> { ProgramEntry.OSVersion.Win32 },
            ((DataGridViewComboBoxCell)grid["Application Version", 0]).DataSource);
         Assert.Equal("DirectX8", SavedEntries()[0].Attributes["GraphicAPI"].Value);
      }
   }

   [Fact]
   public void EnableCopiesTheLibraryAfterBackingUpAndDisableRestores()
   {
      string folder = Folder("A");
      string dll = Path.Combine(folder, "d3d9.dll");
      File.WriteAllText(dll, "original");
      // .bak0 is taken, so the backup goes to .bak1 and .bak0 must survive both enabling and
      // disabling.
      File.WriteAllText(dll + ".bak0", "older backup");
      WriteDb(Entry(folder, "Win64", "DirectX9"));
      using (MainDialog dialog = Open())
      using (DialogAnswers answers = new DialogAnswers(
         DialogAnswers.Reply(DialogResult.Cancel), DialogAnswers.Reply(DialogResult.OK),
         DialogAnswers.Reply(DialogResult.OK), DialogAnswers.Reply(DialogResult.OK), DialogAnswers.Reply(DialogResult.OK)))
      {
         DataGridView grid = Grid(dialog);
         grid["Enabled", 0].Value = true;
         Assert.Equal(false, grid["Enabled", 0].Value);
         Assert.Equal("original", File.ReadAllText(dll));
         Assert.False(File.Exists(dll + ".bak1"));
         Assert.Contains("Stereo not enabled", answers.Messages[1]);

         grid["Enabled", 0].Value = true;
         Assert.Equal(StandIn("Win64", "d3d9.dll"), File.ReadAllText(dll));
         Assert.Equal("original", File.ReadAllText(dll + ".bak1"));
         Assert.Equal("True", SavedEntries()[0].Attributes["Enabled"].Value);
         // While stereo is on, the library cannot be changed and the row cannot be removed.
         Assert.True(grid["Graphic Library", 0].ReadOnly);
         Assert.True(grid["Remove from List", 0].ReadOnly);

         grid["Enabled", 0].Value = false;
         Assert.Equal("original", File.ReadAllText(dll));
         Assert.False(File.Exists(dll + ".bak1"));
         Assert.Equal("older backup", File.ReadAllText(dll + ".bak0"));
         Assert.False(grid["Graphic Library", 0].ReadOnly);

         // No backup can be written: a warning, and stereo stays off.
         WriteProtect(folder, true);
         try
         {
            grid["Enabled", 0].Value = true;
         }
         finally
         {
            WriteProtect(folder, false);
         }
         Assert.Equal(false, grid["Enabled", 0].Value);
         Assert.Contains("bak1", answers.Messages[4]);
         Assert.Equal("original", File.ReadAllText(dll));
      }
   }

   [Fact]
   public void EnablingAnEntryWhoseFolderIsGoneOffersToRemoveIt()
   {
      // The first entry's folder is never created, so enabling row 0 finds it gone.
      WriteDb(Entry(Path.Combine(root, "gone")), Entry(Folder("B")));
      using (MainDialog dialog = Open())
      using (DialogAnswers answers = new DialogAnswers(DialogAnswers.Reply(DialogResult.Yes)))
      {
         Grid(dialog)["Enabled", 0].Value = true;
         Assert.Contains("does not exist anymore", answers.Messages.Single());
         Assert.Equal(1, Grid(dialog).RowCount);
         Assert.Equal("B.exe", SavedEntries().Cast<XmlNode>().Single().Attributes["Name"].Value);
      }
   }

   [Fact]
   public void BrowseMovesAnEnabledLibraryToTheNewFolder()
   {
      string from = Folder("Old"), to = Folder("New"), own = Folder("Own");
      File.WriteAllText(Path.Combine(own, "opengl32.dll"), "own");
      WriteDb(Entry(from));
      using (MainDialog dialog = Open())
      using (new DialogAnswers(DialogAnswers.ChooseFolder(to), DialogAnswers.ChooseFolder(own), DialogAnswers.Reply(DialogResult.Cancel)))
      {
         Grid(dialog)["Enabled", 0].Value = true;
         ClickCell(dialog, "Change Working Directory", 0);
         Assert.Equal(to, Grid(dialog)["Working Directory", 0].Value);
         Assert.False(File.Exists(Path.Combine(from, "opengl32.dll")));
         Assert.Equal(StandIn("Win32", "opengl32.dll"), File.ReadAllText(Path.Combine(to, "opengl32.dll")));

         // The backup in the new folder is refused: stereo is off, and that is saved.
         ClickCell(dialog, "Change Working Directory", 0);
         Assert.False(File.Exists(Path.Combine(to, "opengl32.dll")));
         Assert.Equal("own", File.ReadAllText(Path.Combine(own, "opengl32.dll")));
         Assert.Equal(false, Grid(dialog)["Enabled", 0].Value);
         Assert.Equal("False", SavedEntries()[0].Attributes["Enabled"].Value);
         Assert.Equal(own, SavedEntries()[0].Attributes["Path"].Value);
      }
   }

   [Fact]
   public void RemoveTakesOutOnlyADisabledEntryAfterYes()
   {
      string a = Folder("A"), b = Folder("B");
      WriteDb(Entry(a, enabled: true), Entry(b));
      using (MainDialog dialog = Open())
      using (DialogAnswers answers = new DialogAnswers(DialogAnswers.Reply(DialogResult.No), DialogAnswers.Reply(DialogResult.Yes)))
      {
         // Three clicks give two messages. The enabled row 0 is kept without a question, and row 1
         // goes only at the second answer, Yes.
         ClickCell(dialog, "Remove from List", 0);
         ClickCell(dialog, "Remove from List", 1);
         Assert.Equal(2, Grid(dialog).RowCount);
         ClickCell(dialog, "Remove from List", 1);
         Assert.Equal(2, answers.Messages.Count);
         Assert.Equal(1, Grid(dialog).RowCount);
         Assert.Equal(a, SavedEntries().Cast<XmlNode>().Single().Attributes["Path"].Value);
      }
   }

   [Fact]
   public void ValidateRemovesGoneEntriesAndCopiesEnabledLibrariesAfresh()
   {
      string a = Folder("A"), b = Folder("B");
      File.WriteAllText(Path.Combine(a, "d3d8.dll"), "stale");
      File.WriteAllText(Path.Combine(b, "opengl32.dll"), "own");
      // One entry has no folder. A is enabled with a stale DirectX8 library. B is disabled and has
      // a library of its own.
      WriteDb(Entry(Path.Combine(root, "gone")), Entry(a, "Win32", "DirectX8", true), Entry(b));
      using (MainDialog dialog = Open())
      using (DialogAnswers answers = new DialogAnswers(DialogAnswers.Reply(DialogResult.OK), DialogAnswers.Reply(DialogResult.OK)))
      {
         Click(dialog, "mButtonValidateInstalls");
         Assert.Contains("gone.exe", answers.Messages[0]);
         Assert.Equal("All files were validated successfully", answers.Messages[1]);
         Assert.Equal(StandIn("Win32", "d3d8.dll"), File.ReadAllText(Path.Combine(a, "d3d8.dll")));
         // A disabled entry's library is left as it is.
         Assert.Equal("own", File.ReadAllText(Path.Combine(b, "opengl32.dll")));
         // Only the entry whose folder is gone is dropped from the saved list.
         Assert.Equal(2, SavedEntries().Count);
      }
   }

   [Fact]
   public void LocateKnownAppsAddsThoseFoundUnderProgramFiles()
   {
      string programFiles = Folder("ProgramFiles");
      Directory.CreateDirectory(Path.Combine(programFiles, "Vendor", "Game"));
      Folder("A");
      // Written as the variable's value plus the known list's Path, the form the assert below
      // expects, so other.exe at \A counts as already listed and is not added.
      WriteDb(Entry(root + @"\A"));
      File.WriteAllText(Path.Combine(root, "obtaVioKnownPrograms.xml"), "<ProgramDataBase>" +
         "<ProgramEntry Name=\"game.exe\" Path=\"\\Vendor\\Game\" WindowsVersion=\"Win32\" GraphicAPI=\"DirectX9\" />" +
         "<ProgramEntry Name=\"absent.exe\" Path=\"\\Vendor\\Absent\" WindowsVersion=\"Win32\" />" +
         "<ProgramEntry Name=\"other.exe\" Path=\"\\A\" WindowsVersion=\"Win64\" />" +
         "</ProgramDataBase>");
      string directory = Environment.CurrentDirectory;
      // Both variables and the current directory are process-wide, so the finally block puts them
      // back. The known list is read from the current directory.
      Environment.SetEnvironmentVariable("ProgramFiles(x86)", programFiles);
      Environment.SetEnvironmentVariable("ProgramW6432", root);
      Environment.CurrentDirectory = root;
      try
      {
         using (MainDialog dialog = Open())
         {
            Click(dialog, "mButtonLocateKnownApps");
            DataGridView grid = Grid(dialog);
            Assert.Equal(2, grid.RowCount);
            Assert.Equal(programFiles + @"\Vendor\Game", grid["Working Directory", 1].Value);
            Assert.Equal(ProgramEntry.GraphicalLibrary.DirectX9, grid["Graphic Library", 1].Value);
         }
      }
      finally
      {
         Environment.CurrentDirectory = directory;
         Environment.SetEnvironmentVariable("ProgramFiles(x86)", null);
         Environment.SetEnvironmentVariable("ProgramW6432", null);
      }
   }

   [Fact]
   public void InformationLinkAsksForTheVendorsPage()
   {
      string log = Path.Combine(root, "browser.log");
      // A browser found first on PATH that writes the address it gets to BROWSER_LOG.
      string browser = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/browser"));
      Environment.SetEnvironmentVariable("PATH", browser + ":" + Environment.GetEnvironmentVariable("PATH"));
      Environment.SetEnvironmentVariable("BROWSER_LOG", log);
      using (MainDialog dialog = Open())
      {
         LinkLabel link = (LinkLabel)dialog.Controls["linkLabel1"];
         typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
         // The browser runs as another process, so the test polls for its log for up to 100 × 50
         // ms = 5 s.
         for (int wait = 0; wait < 100 && !File.Exists(log); ++wait)
         {
            System.Threading.Thread.Sleep(50);
         }
         Assert.Equal("http://stereo-vendor.example/3-D/stereo_profiles.html", File.ReadAllText(log).Trim());
         Assert.True(link.LinkVisited);
      }
   }

   [Fact]
   public void SaveAndCloseWritesTheListAndCloses()
   {
      string a = Folder("A");
      WriteDb(Entry(a, "Win64", "DirectX9"));
      using (MainDialog dialog = Open())
      {
         // With the file gone, what is read below can only have been written by Save and Close.
         File.Delete(DbPath);
         Click(dialog, "mButtonSaveClose");
         Assert.False(dialog.Visible);
         XmlNode saved = SavedEntries().Cast<XmlNode>().Single();
         Assert.Equal(a, saved.Attributes["Path"].Value);
         Assert.Equal("DirectX9", saved.Attributes["GraphicAPI"].Value);
      }
   }

   [Fact]
   public void UninstallRemovesEveryLibraryAndClearsEnabled()
   {
      string a = Folder("A"), b = Folder("B"), own = Folder("Own"), locked = Folder("Locked");
      File.WriteAllText(Path.Combine(a, "opengl32.dll"), "stereo");
      File.WriteAllText(Path.Combine(b, "d3d9.dll"), "stereo");
      File.WriteAllText(Path.Combine(own, "opengl32.dll"), "own");
      File.WriteAllText(Path.Combine(locked, "opengl32.dll"), "stereo");
      WriteDb(Entry(a, enabled: true), Entry(b, "Win64", "DirectX9", true), Entry(own), Entry(locked, enabled: true));
      WriteProtect(locked, true);
      try
      {
         using (DialogAnswers answers = new DialogAnswers(DialogAnswers.Reply(DialogResult.OK)))
         {
            // Runs the program's entry point with "/u", as an uninstall does; the one OK answers
            // the warning about the locked folder.
            typeof(MainDialog).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "/u" } });
            Assert.Contains("Can not disable", answers.Messages.Single());
         }
      }
      finally
      {
         WriteProtect(locked, false);
      }
      Assert.False(File.Exists(Path.Combine(a, "opengl32.dll")));
      Assert.False(File.Exists(Path.Combine(b, "d3d9.dll")));
      Assert.Equal("own", File.ReadAllText(Path.Combine(own, "opengl32.dll")));
      // The library that could not be removed is still there, and so is stereo for it.
      Assert.True(File.Exists(Path.Combine(locked, "opengl32.dll")));
      // The entries keep their order, and only the entry whose library could not be removed stays
      // enabled.
      Assert.Equal(new[] { "False", "False", "False", "True" },
         SavedEntries().Cast<XmlNode>().Select(e => e.Attributes["Enabled"].Value));
      Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f.Visible);
   }
}
