/*
 * Copies one named entry from a zip archive into consecutive flash blocks, starting at block 8.
 * UnzipFile2Raw reads the entry in 2048-byte chunks and collects them in block-sized memory
 * streams. Each full stream goes to WriteAndVerify, which writes it to flash, reads it back and
 * compares it. The first failure, a missing entry or any exception ends the copy with false.
 */
using System;
using System.IO;
using nHardware;
using ICSharpCode.SharpZipLib.Zip;


namespace nFileIO
{
	public class RawFileIO
	{
		public static bool UnzipFile2Raw(string ZipFile, string entryName, string password)
		{

			ZipInputStream s = null;
			try
			{

				lock(typeof(nWbZipLib.Zip))
                {
					s = new ZipInputStream(File.OpenRead(ZipFile));

					if (password != null) s.Password = password;

					ZipEntry entry;

					while ((entry = s.GetNextEntry()) != null)
					{
						// Entry names are compared without regard to case.
						if (string.Compare(entry.Name, entryName, true) == 0)
						{
							byte[] data = new byte[2048];

							int size = data.Length;

							uint BlockNo = 8;
							int count=0;
							MemoryStream ms = new MemoryStream(cHardware.GetFlash().BlockSize);
							while (true) 
							{
								count++;
								for(int i=0; i < data.Length; i++) data[i] = 255;
								size = s.Read(data, 0, data.Length);
								if (size <= 0) break;

								// A chunk that would reach or pass the block end is split: with a
								// 4096-byte block, position 3000 and 2048 bytes read, 1096 bytes
								// finish this block and 952 start the next stream.
								if ((ms.Position+size) < cHardware.GetFlash().BlockSize ) ms.Write(data, 0, size);
								else
								{
									int step1 = cHardware.GetFlash().BlockSize - (int)(ms.Position);
									ms.Write(data, 0, step1);
									if (!WriteAndVerify(BlockNo,ms))
									{
										Console.WriteLine("Error: verifying block {0}", BlockNo);
										return false;
									}
									ms.Close();
									BlockNo++;
									ms = new MemoryStream(cHardware.GetFlash().BlockSize);
									ms.Write(data, step1, size - step1);
								}
							}			
							// If the data ended exactly on a block boundary, this stream is empty
							// and is written as a block of zeros.
							if (!WriteAndVerify(BlockNo,ms))
							{
								Console.WriteLine("Error: verifying block {0}", BlockNo);
								return false;
							}
							ms.Close();										
							break;
						}
					}
					// Entry is null only when no name matched, since a match leaves the loop
					// through break.
					if (entry == null) return false;
				}
			}
			catch (Exception ex )
			{
				Console.WriteLine(ex.Message);
				return false;
			}
			finally
			{
				if (s != null) s.Close();
			}
			return true;			
		}

		private static bool WriteAndVerify(uint blockNo, MemoryStream ms)
		{
			// The stream is first padded with zeros to a whole block.
			bool ret = false;
		
			while (ms.Length < cHardware.GetFlash().BlockSize) ms.WriteByte(0) ;

			if (cHardware.GetFlash().Write(blockNo, 0, (uint)ms.Length, ms.ToArray()) == 0)
			{
				byte[] os = new byte[cHardware.GetFlash().BlockSize];
				if (cHardware.GetFlash().Read(blockNo, 0, (uint)ms.Length, ref os) == 0)
				{	
					int i=0;
					for (; i < ms.Length; i++)
					{
						if(ms.GetBuffer()[i] != os[i]) 
						{
							Console.WriteLine("\nverify error at block {0} byte {1}", blockNo, i);
							break;
						}
					}
					// Success needs every compared byte to match, since a mismatch stops the loop
					// early.
					if (i >= ms.Length) ret = true;
				}
			}
			return ret;
		}
	}
}
