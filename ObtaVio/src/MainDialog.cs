/*
 * Keeps a list of executables in a grid and saves it as XML under the common application data
 * folder. Turning an entry on copies a replacement graphics DLL from a folder beside this program
 * into the executable's directory, first backing up any file already there. Turning it off deletes
 * that DLL and restores the backup. The grid is bound to a fresh array copy of ProgramList after
 * every add or remove, so grid row i is always ProgramList[i], and each rebind raises
 * DataBindingComplete, which reapplies the per-row cell state.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.IO;
using System.Xml;

namespace ObtaVio
{
   public partial class MainDialog : Form
   {
      /// <summary>
      /// Set in the constructor to progDB.xml inside an obtavio folder under CommonApplicationData,
      /// and used for both loading and saving.
      /// </summary>
      string ProgramDBFilePath = null;
      string MessageBoxCaption = null;
      /// <summary>
      /// Source of truth for the grid. Its properties are set through the list indexer, so
      /// ProgramEntry is a reference type and grid edits land in these same objects. After any add
      /// or remove, DataSource must be reassigned, or row indices stop matching list indices.
      /// </summary>
      List<ProgramEntry>
         ProgramList = new List<ProgramEntry>();
      /// <summary>
      /// Set to true just before code writes the Enabled cell back, so the CellValueChanged raised
      /// by that write is consumed instead of running EnableStereo again.
      /// </summary>
      bool mBlockSignals;
      public MainDialog()
      {
         InitializeComponent();
         ProgramDBFilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
            , @"obtavio\progDB.xml");
         MessageBoxCaption = @"ObtaVio StereoEnabler";
         mBlockSignals = false;
         
         // Only the seven columns added below appear, with indices 0 to 6 in the order they are
         // added. The switch in mData_CellValueChanged relies on these: 3 is version, 4 is library
         // and 5 is Enabled.
         mData.AutoGenerateColumns = false;
         mData.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.DisplayedCells;
         // DataPropertyName binds the column to the ProgramEntry property. Name is the key that
         // other methods use to find the column or cell, for example Cells["Graphic Library"].
         DataGridViewColumn column = new DataGridViewTextBoxColumn();
         column.DataPropertyName = "Name";
         column.Name = "Application Name";
         column.ReadOnly = false;
         column.SortMode = DataGridViewColumnSortMode.NotSortable;
         mData.Columns.Add(column);

         column = new DataGridViewTextBoxColumn();
         column.DataPropertyName = "Path";
         column.Name = "Working Directory";
         // The path is only changed through the Browse button column, which keeps the DLL and its
         // backup moving together with it.
         column.ReadOnly = true;
         column.SortMode = DataGridViewColumnSortMode.NotSortable;
         mData.Columns.Add(column);

         // Unbound button column. Its clicks reach mData_CellClick, which matches on the column
         // Name rather than on the index.
         DataGridViewButtonColumn btncolumn = new DataGridViewButtonColumn();
         btncolumn.HeaderText = "";
         btncolumn.Name = "Change Working Directory";
         btncolumn.Text = @"Browse";
         btncolumn.UseColumnTextForButtonValue = true;
         btncolumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
         mData.Columns.Add(btncolumn);

         DataGridViewComboBoxColumn cbcolumn = new DataGridViewComboBoxColumn();
         // The column lists every enum value. Each row's cell is then narrowed with its own data
         // source in SetAvailableOS and SetAvailableGraphicLibraries.
         cbcolumn.DataSource = Enum.GetValues(typeof(ProgramEntry.OSVersion));
         cbcolumn.DataPropertyName = "WindowsVersion";
         cbcolumn.Name = "Application Version";
         cbcolumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
         mData.Columns.Add(cbcolumn);

         cbcolumn = new DataGridViewComboBoxColumn();
         cbcolumn.DataSource = Enum.GetValues(typeof(ProgramEntry.GraphicalLibrary));
         cbcolumn.DataPropertyName = "GraphicAPI";
         cbcolumn.Name = "Graphic Library";
         cbcolumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
         mData.Columns.Add(cbcolumn);

         column = new DataGridViewCheckBoxColumn();
         column.DataPropertyName = "Enabled";
         column.Name = "Enabled";
         column.AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
         mData.Columns.Add(column);

         btncolumn = new DataGridViewButtonColumn();
         btncolumn.HeaderText = "Remove from List";
         btncolumn.Name = "Remove from List";
         btncolumn.Text = @"Remove";
         btncolumn.UseColumnTextForButtonValue = true;
         btncolumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
         mData.Columns.Add(btncolumn);

         // Runs after the columns exist, so binding the loaded list fills them and raises
         // DataBindingComplete.
         LoadProgramDB();
      }

      private void LoadProgramDB()
      {
         // With no saved file, the list stays empty and the grid stays unbound until the first
         // add.
         if (File.Exists(ProgramDBFilePath))
         {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched.
            doc.XmlResolver = null;
            doc.Load(ProgramDBFilePath);
            // Matches ProgramEntry elements at any depth, in document order, which becomes the row
            // order.
            foreach (XmlNode node in doc.SelectNodes(@"//ProgramEntry"))
            {
               ProgramList.Add(ProgramEntry.FromNode(node));
            }
            mData.DataSource = ProgramList.ToArray();
         }
      }

      private void SaveProgramDB()
      {
         // Rebuilds the whole document from ProgramList and overwrites the file, so the file
         // always mirrors the list as it is at the moment of saving.
         XmlDocument doc = new XmlDocument();
         XmlNode baseNode = doc.CreateElement(@"ProgramDataBase");
         doc.AppendChild(baseNode);
         foreach (ProgramEntry entry in ProgramList)
         {
            entry.AppendToXml(baseNode);
         }
         doc.Save(ProgramDBFilePath);
      }
      /// <summary>
      /// Does a plain byte-by-byte search for the exact, case-sensitive ASCII bytes of d3d9.dll. If
      /// the array is shorter than 8 bytes, maxIndex is negative, the loop never runs and the
      /// result is false. For an array that is exactly those 8 bytes, maxIndex is 0 and a single
      /// pass reaches compIndex 7 and returns true.
      /// </summary>
      bool findD3D9(byte[] byteArray)
      {
         byte[] searchedBA = System.Text.Encoding.ASCII.GetBytes("d3d9.dll");
         int byteArrayLength = byteArray.Length;
         int searechBALength = searchedBA.Length;
         int maxIndex = byteArrayLength - searechBALength;
         for (int startIndex = 0; startIndex <= maxIndex; ++startIndex)
         {
            for (int compIndex = 0; compIndex < searechBALength; ++compIndex)
            {
               if (byteArray[startIndex + compIndex] != searchedBA[compIndex])
               {
                  break;
               }
               else if (compIndex == (searechBALength - 1))
               {
                  return true;
               }
            }
         }
         return false;
      }

      private void mButtonAddApplication_Click(object sender, EventArgs e)
      {
         OpenFileDialog dlg = new OpenFileDialog();
         dlg.Filter = @"Applications|*.exe|All Files|*.*";
         dlg.Title = @"Choose Application";
         if (dlg.ShowDialog() == DialogResult.OK)
         {
            ProgramEntry entry = new ProgramEntry();
            string path = dlg.FileName;
            // Name is the file name with its extension. Path comes from GetDirectoryName, which
            // has no trailing separator, and that is why GetDllName returns names that start with
            // a backslash.
            entry.Name = Path.GetFileName(path);
            entry.Path = Path.GetDirectoryName(path);
            // The exact-duplicate check comes first, so re-adding the same executable gives this
            // message rather than the same-directory one below.
            if (ProgramList.Exists(p => (p.Name == entry.Name) && (p.Path == entry.Path)))
            {
               MessageBox.Show(@"This application has already been added!",
                   MessageBoxCaption,
                  MessageBoxButtons.OK, MessageBoxIcon.Information);
               return;
            }
            // Only one entry is allowed per directory, because the DLL is placed by directory and
            // two entries would share one file and one backup.
            if (ProgramList.Exists(p => p.Path == entry.Path))
            {
               ProgramEntry existing = ProgramList.Find(p => p.Path == entry.Path);
               string msg =
                  string.Format(
                     "It is not possible to enable stereo for: {0}{0}    {1}{0}{0}" +
                     "There is already a stereo enabled application in the same directory:{0}{2}{0}",
                     Environment.NewLine, entry.Name,
                     existing.Name);

               MessageBox.Show(msg,
                  MessageBoxCaption,
                  MessageBoxButtons.OK, MessageBoxIcon.Information);
               return;
            }
            PeHeaderReader pereader = new PeHeaderReader(dlg.FileName);
            // Only a 64-bit image changes the version. Otherwise it keeps the default from
            // ProgramEntry.
            if (pereader.IsX64)
            {
               entry.WindowsVersion = ProgramEntry.OSVersion.Win64;
            }
            FileInfo fi = new FileInfo(path);
            // Only files under 5,242,880 bytes are read whole and scanned. Larger files keep the
            // default library.
            if (fi.Length < /* 5 MB */ (1024 * 1024 * 5))
            {
               byte[] fileContent = File.ReadAllBytes(dlg.FileName);
               if (findD3D9(fileContent))
               {
                  entry.GraphicAPI = ProgramEntry.GraphicalLibrary.DirectX9;
               }
            }

            // Append, rebind so the new row appears and aligns, then save at once.
            ProgramList.Add(entry);
            mData.DataSource = ProgramList.ToArray();
            SaveProgramDB();
         }
      }

      /// <summary>
      /// Raised right after the dirty-state handler commits an edit. A change of version re-filters
      /// the libraries allowed for that row, and a change of library re-filters the versions.
      /// </summary>
      private void mData_CellValueChanged(object sender, DataGridViewCellEventArgs e)
      {
         switch (e.ColumnIndex)
         {
         case 3: // Application Version
            SetAvailableGraphicLibraries(e.RowIndex);
            break;
         case 4: // Graphic Library
            SetAvailableOS(e.RowIndex);
            break;
         case 5: // Enabled
            // Resetting the checkbox in EnableStereo raises this event again, and the flag makes
            // that echo skip EnableStereo once.
            if (mBlockSignals)
            {
               mBlockSignals = false;
            }
            else
            {
               EnableStereo(e);
            }
            break;
         }

         // Saves after every committed cell change, including name edits, an echo that was
         // skipped, and an EnableStereo call that returned early.
         SaveProgramDB();
      }

      private void mData_CellClick(object sender, DataGridViewCellEventArgs e)
      {
         // Header clicks have RowIndex -1 and are ignored. The two checks are independent, and a
         // single click matches at most one column.
         if (e.RowIndex >= 0 &&
             e.ColumnIndex == mData.Columns["Remove from List"].Index)
         {
            RemoveFromList(e.RowIndex);
         }
         if (e.RowIndex >= 0 &&
             e.ColumnIndex == mData.Columns["Change Working Directory"].Index)
         {
            BrowseWorkingDirectory(e.RowIndex);
         }
      }

      private void mData_CurrentCellDirtyStateChanged(object sender, EventArgs e)
      {
         // Committing on dirty makes checkbox and combo changes raise CellValueChanged at once,
         // instead of only when the cell loses focus.
         if (mData.IsCurrentCellDirty)
         {
            mData.CommitEdit(DataGridViewDataErrorContexts.Commit); //raises the current cell value changed event
         }
      }

      private void mData_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
      {
         if (e.ColumnIndex >= 0 &&
            e.RowIndex >= 0)
         {
            // Makes the hovered cell current, so the next click acts on it without first having to
            // select it.
            mData.CurrentCell = mData[e.ColumnIndex, e.RowIndex];
         }
      }

      private void SetAvailableGraphicLibraries(int RowIndex)
      {
         DataGridViewComboBoxCell cell = (DataGridViewComboBoxCell)mData.Rows[RowIndex].Cells["Graphic Library"];
         // A per-cell DataSource overrides the column's full enum list for this row only.
         cell.DataSource = ProgramList[RowIndex].AvailableGraphicLibraries;
      }

      private void SetAvailableOS(int RowIndex)
      {
         DataGridViewComboBoxCell cell = (DataGridViewComboBoxCell)mData.Rows[RowIndex].Cells["Application Version"];
         cell.DataSource = ProgramList[RowIndex].AvailableOS;
      }

      private void EnableStereo(DataGridViewCellEventArgs e)
      {
         // A missing directory leads to an offer to remove the entry. Either answer returns
         // without touching files; No leaves stereo off.
         if (Directory.Exists(ProgramList[e.RowIndex].Path) == false)
         {
            string MSG = string.Format("The Program: {0}{0} {1} {0}{0}does not exist anymore in {0}{0}{2}{0}{0}" +
               "Do you want to remove the entry from the list?", Environment.NewLine,
               ProgramList[e.RowIndex].Name, ProgramList[e.RowIndex].Path);
            if (MessageBox.Show(MSG, MessageBoxCaption,
               MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
               // The entry is removed while its own event is being handled, then the grid is
               // rebound so the remaining rows move up to match the list.
               ProgramList.RemoveAt(e.RowIndex);
               mData.DataSource = ProgramList.ToArray();
               SaveProgramDB();
            }
            else if (ProgramList[e.RowIndex].Enabled)
            {
               // The committed check has already set Enabled to true, so it is written back to
               // false with the echo blocked. If the user had unchecked the box, Enabled is
               // already false and nothing needs undoing.
               mBlockSignals = true;
               mData[e.ColumnIndex, e.RowIndex].Value = false;
            }
            return;
         }
         // CopyObtaVioGraphicLibrary does nothing unless the bound entry's Enabled is already
         // true, which the committed edit has set.
         bool val = Convert.ToBoolean(mData[e.ColumnIndex, e.RowIndex].Value.ToString());
         if (val) // we want to enable 3d for this program
         {
            if (CopyObtaVioGraphicLibrary(e.RowIndex) == false)
            {
               // The cell is reset to false with the echo blocked, and the bound entry goes back
               // to off.
               mBlockSignals = true; // copy faild, so no change
               mData[e.ColumnIndex, e.RowIndex].Value = false;
               return;
            }
         }
         else // we need to remove the obtavio library
         {
            if (RemoveObtaVioGraphicLibrary(e.RowIndex) == false)
            {
               // The library is still in place, so the box is checked again to match what is on
               // disk.
               mBlockSignals = true;
               mData[e.ColumnIndex, e.RowIndex].Value = true;
               return;
            }
         }
         // Only reached after a successful copy or removal. While stereo is on, the version,
         // library, browse and remove cells are greyed out and read-only; they become editable
         // again when stereo is off.
         EnableOsAndLibCell(e.RowIndex, val == false);
      }

      private void RemoveFromList(int ProgramListIndex)
      {
         // Returns silently for an enabled entry, so stereo must be turned off before the entry
         // can be removed.
         if (ProgramList[ProgramListIndex].Enabled)
         {
            return;
         }
         string name = ProgramList[ProgramListIndex].Name;
         
         string msg = string.Format("Do you really want to remove    {0}{0}{1}{0}{0} from the list?",
            Environment.NewLine, name);
         if (MessageBox.Show(msg, MessageBoxCaption, MessageBoxButtons.YesNo,
            MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Yes)
         {
            if (ProgramList[ProgramListIndex].Enabled)
            {
               if (RemoveObtaVioGraphicLibrary(ProgramListIndex) == false)
               {
                  return;
               }
            }

            // Remove, rebind to realign rows with the list, then save.
            ProgramList.RemoveAt(ProgramListIndex);
            mData.DataSource = ProgramList.ToArray();
            SaveProgramDB();
         }
         
      }

      private void BrowseWorkingDirectory(int ProgramListIndex)
      {
         // The library is taken out of the old directory before the path can change, then put into
         // the new one. On cancel it goes back into the same directory. If it cannot be taken out,
         // the path stays; if it cannot be put in, stereo is off for the entry.
         if (ProgramList[ProgramListIndex].Enabled && RemoveObtaVioGraphicLibrary(ProgramListIndex) == false)
         {
            return;
         }
         FolderBrowserDialog dlg = new FolderBrowserDialog();
         dlg.SelectedPath = ProgramList[ProgramListIndex].Path;
         dlg.ShowNewFolderButton = false;
         DialogResult result = dlg.ShowDialog();
         if (result == DialogResult.OK)
         {
            // On Cancel the path is kept, and the library is put back into that same directory.
            ProgramList[ProgramListIndex].Path = dlg.SelectedPath;
         }
         if (ProgramList[ProgramListIndex].Enabled && CopyObtaVioGraphicLibrary(ProgramListIndex) == false)
         {
            // When the copy fails, the entry is left off; the rebind below then shows the box
            // unchecked.
            ProgramList[ProgramListIndex].Enabled = false;
         }
         mData.DataSource = ProgramList.ToArray();
         SaveProgramDB();
      }

      private void EnableOsAndLibCell(int RowIndex, bool Enable)
      {
         // The Name and Enabled cells are left alone, so an enabled entry can still be renamed and
         // switched off.
         DataGridViewCell cell = mData.Rows[RowIndex].Cells["Application Version"];
         EnableComboBox(cell, Enable);
         cell = mData.Rows[RowIndex].Cells["Graphic Library"];
         EnableComboBox(cell, Enable);
         cell = mData.Rows[RowIndex].Cells["Change Working Directory"];
         EnableComboBox(cell, Enable);
         cell = mData.Rows[RowIndex].Cells["Remove from List"];
         EnableComboBox(cell, Enable);
      }

      /// <summary>
      /// Applied to button cells as well as combo cells: Enable false makes the cell read-only and
      /// grey, and true restores black on white.
      /// </summary>
      private void EnableComboBox(DataGridViewCell comboCell, bool enable)
      {
         comboCell.ReadOnly = !enable;
         if (enable)
         {
            comboCell.Style.ForeColor = Color.Black;
            comboCell.Style.BackColor = Color.White;
         }
         else
         {
            comboCell.Style.ForeColor = Color.Gray;
            comboCell.Style.BackColor = Color.LightGray;
         }

      }

      private void mData_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
      {
         // Every rebind rebuilds the rows and drops per-cell state, so ReadOnly, colours and
         // per-cell combo sources are reapplied for every row here.
         for (int rowIndex = 0; rowIndex < mData.RowCount; ++rowIndex)
         {
            // The checkbox value is turned into text and parsed, so a "True" or "False" value
            // gives the bool.
            bool val = Convert.ToBoolean(mData["Enabled", rowIndex].Value.ToString());
            EnableOsAndLibCell(rowIndex, val == false);
            SetAvailableOS(rowIndex);
            SetAvailableGraphicLibraries(rowIndex);
         }
      }

      bool CopyObtaVioGraphicLibrary(int ProgramListIndex)
      {
         ProgramEntry entry = ProgramList[ProgramListIndex];
         // A disabled entry counts as success with nothing copied. mButtonValidateInstalls_Click
         // relies on this when it calls the method for every row.
         if (!entry.Enabled)
         {
            return true;
         }
         // For example, a Path of C:\Games and DirectX8 give C:\Games\d3d8.dll.
         string dllPath = entry.Path + GetDllName(ProgramListIndex);
         if (File.Exists(dllPath))
         {
            string msg = string.Format(
               @"In order to enable stereo for this application{0}" +
               @"ObtavioStereo Enabler has to create a backup copy{0}" +
               @"of a file found in the application directory.{0}{0}" +
               @"Click OK to create this copy or Cancel to abort."
               , Environment.NewLine);
            DialogResult result = MessageBox.Show(msg, MessageBoxCaption,
               MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            if (result == DialogResult.OK)
            {
               int iteration = 0;
               // The assignment inside the condition leaves BackupFileName at the first free name.
               // If d3d9.dll.bak0 already exists and .bak1 does not, the backup goes to
               // d3d9.dll.bak1.
               while (File.Exists(entry.BackupFileName = (dllPath + string.Format(@".bak{0}", iteration))))
               {
                  ++iteration;
               }
               try
               {
                  File.Copy(dllPath, entry.BackupFileName);
               }
               catch (Exception ex)
               {
                  MessageBox.Show(ex.Message, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                  return false;
               }
               // Only set once the copy has succeeded, so RemoveObtaVioGraphicLibrary restores
               // from a backup only when one was really made.
               entry.BackupCreated = true;
            }
            else
            {
               MessageBox.Show(@"Stereo not enabled.", MessageBoxCaption,
                  MessageBoxButtons.OK, MessageBoxIcon.Information);
               return false;
            }
         }
         try
         {
            // Overwrites the application's file, now backed up, with the library chosen by version
            // and API.
            File.Copy(GetTALSALIOLibrayPath(ProgramListIndex), dllPath, true);
         }
         catch (Exception ex)
         {
            // The file is still the application's own, so the backup just made is dropped.
            if (entry.BackupCreated)
            {
               File.Delete(entry.BackupFileName);
               entry.BackupCreated = false;
            }
            MessageBox.Show(ex.Message, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
         }
         return true;
      }

      bool RemoveObtaVioGraphicLibrary(int ProgramListIndex)
      {
         ProgramEntry entry = ProgramList[ProgramListIndex];
         // Whatever file sits at the DLL path is deleted, and then the recorded backup, if any, is
         // copied back and deleted.
         string dllPath = entry.Path + GetDllName(ProgramListIndex);
         try
         {
            if (File.Exists(dllPath))
            {
               File.Delete(dllPath);
            }
            if (entry.BackupCreated)
            {
               if (File.Exists(entry.BackupFileName))
               {
                  File.Copy(entry.BackupFileName, dllPath);
                  File.Delete(entry.BackupFileName);
               }
               // The backup fields are cleared even when the backup file was no longer there, so
               // the entry no longer points to a backup.
               entry.BackupFileName = @"";
               entry.BackupCreated = false;
            }
         }
         catch (IOException)
         {
            string msg =
               string.Format(
                  @"Can not disable ObtaVio Stereo Driver!{0}" +
                  @"The application {0}{1}{0} is still in use." +
                  @"You have to close this appication first.",
                  Environment.NewLine, entry.Name);
            MessageBox.Show(msg, MessageBoxCaption,
               MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
         }
         catch (System.UnauthorizedAccessException)
         {
            string msg =
               string.Format(
                  @"Can not disable ObtaVio Stereo Driver!{0}" +
                  @"The application {0}{1}{0} is still in use." +
                  @"You have to close this appication first.",
                  Environment.NewLine, entry.Name);
            MessageBox.Show(msg, MessageBoxCaption,
               MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
         }
         return true;
      }

      string GetDllName(int ProgramListIndex)
      {
         ProgramEntry entry = ProgramList[ProgramListIndex];
         // Returns null for any GraphicAPI other than these three.
         if (entry.GraphicAPI == ProgramEntry.GraphicalLibrary.OpenGL)
         {
            return @"\opengl32.dll";
         }
         else if (entry.GraphicAPI == ProgramEntry.GraphicalLibrary.DirectX8)
         {
            return @"\d3d8.dll";
         }
         else if (entry.GraphicAPI == ProgramEntry.GraphicalLibrary.DirectX9)
         {
            return @"\d3d9.dll";
         }
         return null;
      }

      string GetTALSALIOLibrayPath(int ProgramListIndex)
      {
         // Depends on both WindowsVersion and GraphicAPI; while stereo is on, greying out those
         // cells stops them from changing under the copied file.
         ProgramEntry entry = ProgramList[ProgramListIndex];
         // For example, an executable in C:\Tools with Win64 and DirectX9 gives
         // C:\Tools\talsalioStereoLibs\Win64\d3d9.dll. The enum name is the folder name.
         string talsalioSELibrary =
            Path.GetDirectoryName(Application.ExecutablePath) +
            @"\talsalioStereoLibs\" + entry.WindowsVersion + GetDllName(ProgramListIndex);
         return talsalioSELibrary;
      }

      private void mData_DataError(object sender, DataGridViewDataErrorEventArgs e)
      {
         // Format slot {0} is the newline, and {1} to {3} are the row, column and message.
         MessageBox.Show(
            string.Format("DataErrorEvent Row: {1} Column: {2} {0} Message {3}",
            Environment.NewLine, e.RowIndex,
            e.ColumnIndex, e.Exception.Message));
         // When a cell value fails to fit its column, the entry is reset to OpenGL and Win32, and
         // Cancel keeps the grid from raising the exception.
         ProgramList[e.RowIndex].GraphicAPI = ProgramEntry.GraphicalLibrary.OpenGL;
         ProgramList[e.RowIndex].WindowsVersion = ProgramEntry.OSVersion.Win32;
         e.Cancel = true;
      }

      private void mButtonSaveClose_Click(object sender, EventArgs e)
      {
         SaveProgramDB();
         Close();
      }

      bool ProgramExists(int index)
      {
         return Directory.Exists(ProgramList[index].Path);
      }
      /// <summary>
      /// Removes at most one missing entry per call and returns true when it does, since RemoveAt
      /// shifts later indices. The caller loops until it returns false. Each removal rebinds and
      /// saves, but the library is not touched.
      /// </summary>
      bool RemoveAbsentPrograms()
      {
         for (int index = 0; index < ProgramList.Count; ++index)
         {
            if (ProgramExists(index) == false)
            {
               string msg = string.Format("The application {0} no long exists." +
                                       "{1}The entry is being removed from the program list.",
                  ProgramList[index].Name, Environment.NewLine);
               MessageBox.Show(msg);
               ProgramList.RemoveAt(index);
               mData.DataSource = ProgramList.ToArray();
               SaveProgramDB();
               return true;
            }
         }
         return false;
      }

      private void mButtonValidateInstalls_Click(object sender, EventArgs e)
      {
         int failCount = 0;
         // The empty body is deliberate: all the work is in the condition, which repeats until no
         // entry is missing.
         do
         {
         } while (RemoveAbsentPrograms());
         for (int index = 0; index < ProgramList.Count; ++index)
         {
            // Each enabled entry is removed and then copied again. The copy returns true without
            // copying for disabled entries, so only enabled ones get the library back.
            if (ProgramList[index].Enabled && RemoveObtaVioGraphicLibrary(index) == false)
            {
               ++failCount;
            }
            // For an entry that had a backup, the removal above restores the original file, so
            // this copy finds a file again and asks once more whether to back it up. A single
            // entry can add 2 to failCount.
            if (CopyObtaVioGraphicLibrary(index) == false)
            {
               ++failCount;
            }
         }
         if (failCount > 0)
         {
            MessageBox.Show("Some files were not validated and could be out date or corrupt");
         }
         else
         {
            MessageBox.Show("All files were validated successfully");
         }

      }

      private void mButtonLocateKnownApps_Click(object sender, EventArgs e)
      {
         // A relative name, so the file is looked up in the current working directory, not next to
         // the executable.
         if (File.Exists(@"obtaVioKnownPrograms.xml"))
         {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(@"obtaVioKnownPrograms.xml");
            foreach (XmlNode node in doc.SelectNodes(@"//ProgramEntry"))
            {
               ProgramEntry entry = ProgramEntry.FromNode(node);
               // Win64 entries are skipped unless this process is 64-bit, where IntPtr.Size is 8.
               if ((entry.WindowsVersion != ProgramEntry.OSVersion.Win64) || (IntPtr.Size == 8))
               {
                  if ((entry.WindowsVersion == ProgramEntry.OSVersion.Win32))
                  {
                     // The Path in the known-programs file is a suffix joined to the folder that
                     // Utils returns.
                     entry.Path = Utils.ProgramFilesx86() + entry.Path;
                  }
                  else
                  {
                     entry.Path = Utils.ProgramFilesx64() + entry.Path;
                  }
                  if (Directory.Exists(entry.Path))
                  {
                     // New entries are not added when an entry with the same directory exists,
                     // which keeps to one entry per directory. They are saved only on the next
                     // change or on Save and Close.
                     if (ProgramList.Exists(listP => listP.Path == entry.Path) == false)
                     {
                        ProgramList.Add(entry);
                     }
                  }
               }
            }
            mData.DataSource = ProgramList.ToArray();
         }
      }

      private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
      {
         // Marks the link as visited, then passes the address to Process.Start to open it.
         linkLabel1.LinkVisited = true;

         System.Diagnostics.Process.Start(@"http://stereo-vendor.example/3-D/stereo_profiles.html");
      }
      /// <summary>
      /// This restores every enabled entry's original library, clears Enabled where that worked and
      /// saves. It always returns true.
      /// </summary>
      public bool Uninstall()
      {
         for (int index = 0; index < ProgramList.Count; ++index)
         {
            // An entry whose removal fails keeps Enabled true, after the in-use message box has
            // been shown.
            if (ProgramList[index].Enabled && RemoveObtaVioGraphicLibrary(index))
            {
               ProgramList[index].Enabled = false;
            }
         }
         SaveProgramDB();
         return true;
      }
   }
}
