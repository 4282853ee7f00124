using System;

namespace ObtaVio
{
   /// <summary>
   /// The Program Files folders, read from the environment variables that Windows sets for them.
   /// </summary>
   static class Utils
   {
      /// <summary>
      /// The 32-bit Program Files folder; on a 32-bit Windows only ProgramFiles is set.
      /// </summary>
      public static string ProgramFilesx86()
      {
         return Environment.GetEnvironmentVariable("ProgramFiles(x86)")
            ?? Environment.GetEnvironmentVariable("ProgramFiles");
      }

      /// <summary>
      /// The 64-bit Program Files folder, which Windows also sets for 32-bit processes.
      /// </summary>
      public static string ProgramFilesx64()
      {
         return Environment.GetEnvironmentVariable("ProgramW6432");
      }
   }
}
