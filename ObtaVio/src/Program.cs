/*
 * Starts the program. A first argument of /u or /U builds the dialog without showing it, which
 * loads the saved list, and then runs Uninstall; otherwise the dialog runs as the main window.
 */
using System;
using System.Windows.Forms;

namespace ObtaVio
{
   static class Program
   {
      /// <summary>
      /// The main entry point for the application.
      /// </summary>
      [STAThread]
      static void Main(string[] args)
      {
         if(args.Length > 0)
         {
            if (args[0] == "/u" || args[0] == "/U")
            {
               // The constructor loads the saved list, so Uninstall has entries to work on without
               // the window being shown.
               MainDialog dialog = new MainDialog();
               dialog.Uninstall();
               return;
            }
         }
         Application.EnableVisualStyles();
         Application.SetCompatibleTextRenderingDefault(false);
         Application.Run(new MainDialog());
      }
   }
}
