using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

/// <summary>
/// Answers the program's own modal dialogs in-process: each answer acts, in order, on the next
/// modal form that opens, and the text of every message box is kept.
/// </summary>
sealed class DialogAnswers : IDisposable
{
   readonly Queue<Action<Form>> answers;
   readonly HashSet<Form> answered = new HashSet<Form>();
   readonly Timer timer = new Timer { Interval = 50 };
   public readonly List<string> Messages = new List<string>();

   public DialogAnswers(params Action<Form>[] answers)
   {
      this.answers = new Queue<Action<Form>>(answers);
      timer.Tick += delegate
      {
         Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && !answered.Contains(f));
         if (form == null)
         {
            return;
         }
         answered.Add(form);
         FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
         if (text != null)
         {
            Messages.Add((string)text.GetValue(form));
         }
         // A dialog that no answer was left for is cancelled, so a test cannot hang on it.
         (this.answers.Count > 0 ? this.answers.Dequeue() : Reply(DialogResult.Cancel))(form);
      };
      timer.Start();
   }

   public static Action<Form> Reply(DialogResult result)
   {
      return form => form.DialogResult = result;
   }

   /// <summary>Mono's file dialog: the file name box, then its Open button.</summary>
   public static Action<Form> OpenFile(string path)
   {
      return form =>
      {
         All(form).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
         All(form).OfType<Button>().First(b => b.Text == "Open").PerformClick();
      };
   }

   /// <summary>Mono's folder dialog: its tree selects the folder, then OK.</summary>
   public static Action<Form> ChooseFolder(string path)
   {
      return form =>
      {
         TreeView tree = All(form).OfType<TreeView>().First();
         tree.GetType().GetProperty("SelectedPath").SetValue(tree, path);
         All(form).OfType<Button>().First(b => b.Text == "OK").PerformClick();
      };
   }

   static IEnumerable<Control> All(Control parent)
   {
      foreach (Control child in parent.Controls)
      {
         yield return child;
         foreach (Control grandChild in All(child))
         {
            yield return grandChild;
         }
      }
   }

   public void Dispose()
   {
      timer.Dispose();
   }
}
