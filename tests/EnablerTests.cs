using System;
using System.IO;
using System.Linq;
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
   static readonly string DbPath = Path.Combine(
      Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "obtavio", "progDB.xml");
   readonly string savedDb;
   readonly string root = Path.Combine(Path.GetTempPath(), "enabler-" + Guid.NewGuid().ToString("N"));

   public EnablerTests()
   {
      Directory.CreateDirectory(Path.GetDirectoryName(DbPath));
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

   /// <summary>Writes progDB.xml with one entry for each folder, named after it.</summary>
   static void WriteDb(params string[] entries)
   {
      File.WriteAllText(DbPath, "<ProgramDataBase>" + string.Concat(entries) + "</ProgramDataBase>");
   }

   static string Entry(string path, string version = "Win32", string library = "OpenGL", bool enabled = false)
   {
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
      Application.DoEvents();
      return dialog;
   }

   static DataGridView Grid(MainDialog dialog)
   {
      return (DataGridView)dialog.Controls["mData"];
   }

   static void Click(MainDialog dialog, string button)
   {
      ((Button)dialog.Controls[button]).PerformClick();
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
      File.Delete(DbPath);
      using (MainDialog dialog = Open())
      {
         Assert.Equal(0, Grid(dialog).RowCount);
      }
   }
}
