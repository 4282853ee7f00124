using System.IO;

namespace ObtaVio
{
   /// <summary>
   /// Reads the PE header of a file. IsX64 is true only for a 64-bit (PE32+) image; any other
   /// file, whether a 32-bit image or no image at all, leaves it false.
   /// </summary>
   public class PeHeaderReader
   {
      public bool IsX64 { get; private set; }

      public PeHeaderReader(string filePath)
      {
         using (BinaryReader reader = new BinaryReader(File.OpenRead(filePath)))
         {
            Stream stream = reader.BaseStream;
            // The DOS header starts with "MZ" and holds the PE header's offset at 0x3C.
            if (stream.Length < 0x40 || reader.ReadUInt16() != 0x5A4D)
            {
               return;
            }
            stream.Position = 0x3C;
            long peOffset = reader.ReadUInt32();
            // "PE\0\0", the 20-byte file header, then the optional header's magic number.
            if (peOffset > stream.Length - 26)
            {
               return;
            }
            stream.Position = peOffset;
            if (reader.ReadUInt32() != 0x00004550)
            {
               return;
            }
            stream.Position = peOffset + 24;
            IsX64 = reader.ReadUInt16() == 0x20B;
         }
      }
   }
}
