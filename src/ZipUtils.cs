using System;
using System.IO;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ZipUtils
{
	//////////////////////////////////////////////////////////////////////////
	// helper functions
	//////////////////////////////////////////////////////////////////////////
	
	public static List<string> ListEntries(string zipPath)
	{
		// Names come back in archive order, directory entries included.
		List<string> result = new List<string>();
		
		using(ZipInputStream s = new ZipInputStream(File.OpenRead(zipPath)))
		{
			ZipEntry theEntry = null;
			while((theEntry = s.GetNextEntry()) != null)
			{
				result.Add(theEntry.Name);
			}
		}
		
		return result;
	}
	
	/// <summary>
	/// Both paths are made absolute with exactly one trailing separator, so "/dlc/pack/" does not
	/// match "/dlc/pack2/x/". The ordinal comparison is case-sensitive, and an empty path stands
	/// for the current directory.
	/// </summary>
	private static bool IsInsideDirectory(string targetDirectory, string path)
	{
		string baseFull = Path.GetFullPath(string.IsNullOrEmpty(targetDirectory) ? "." : targetDirectory);
		baseFull = baseFull.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
		string full = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path);
		full = full.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
		return full.StartsWith(baseFull, StringComparison.Ordinal);
	}
	
	/// <summary>
	/// Directory entries have an empty file name, so only their directory is checked.
	/// </summary>
	private static bool IsEntryInsideDirectory(string targetDirectory, string directoryName, string fileName, string filePath)
	{
		if(!IsInsideDirectory(targetDirectory, directoryName))
		{
			return false;
		}
		return fileName == String.Empty || IsInsideDirectory(targetDirectory, filePath);
	}
	
	//////////////////////////////////////////////////////////////////////////
	// synchronous version
	//////////////////////////////////////////////////////////////////////////
	
	public static void UnzipFile(string zipPath, string targetDirectory)
	{
		// Extracts under targetDirectory and overwrites existing files. An entry resolving outside
		// it is logged and skipped, and the rest continue.
		bool debugOutput = false;
		
		using(ZipInputStream s = new ZipInputStream(File.OpenRead(zipPath) ))
		{
			ZipEntry theEntry;
			while((theEntry = s.GetNextEntry()) != null)
			{
				if(debugOutput)
				{
					Logger.Log(nameof(ZipUtils), "Zip file entry: " + theEntry.Name);
				}
				
				// Example: target "/dlc" and entry "pages/p1.png" give directoryName "/dlc/pages"
				// and fileName "p1.png". A name with ".." or a rooted path resolves outside the
				// target and is skipped.
				string directoryName = Path.Combine(targetDirectory, Path.GetDirectoryName(theEntry.Name));
				string fileName      = Path.GetFileName(theEntry.Name);
				string filePath      = Path.Combine(directoryName, fileName);
				
				if(!IsEntryInsideDirectory(targetDirectory, directoryName, fileName, filePath))
				{
					Logger.LogError(nameof(ZipUtils), "Skipping zip entry outside target directory: " + theEntry.Name);
					continue;
				}
				
				// create directory
				if(directoryName.Length > 0)
				{
					// Creates any missing parent directories and does nothing if the directory
					// exists.
					Directory.CreateDirectory(directoryName);
				}
				
				if(fileName != String.Empty)
				{
					//Note: You need to close the file stream after this is called, otherwise the file will not save properly.
					using(FileStream streamWriter = File.Create(filePath))
					{
						int size = 4096;
						byte[] data = new byte[4096];
						while(true)
						{
							// Read returns 0 at the end of the current entry's data, not of the
							// archive.
							size = s.Read(data, 0, data.Length);
							if(size > 0)
							{
								streamWriter.Write(data, 0, size);
							}
							else
							{
								break;
							}
						}
					}
				}
			}
		}
	}
	
	//////////////////////////////////////////////////////////////////////////
	// async version
	//////////////////////////////////////////////////////////////////////////
	public delegate void AsyncUnzipProgress(float progress);
	public delegate void AsyncUnzipComplete();
	
	/// <summary>
	/// Extracts one entry per frame. Progress is reported before the index advances, so with 4
	/// entries the reports are 0, 0.25, 0.5 and 0.75, and completion is signalled separately.
	/// Skipped entries advance the index without a report or a yield. Both callbacks are invoked
	/// without a null check.
	/// </summary>
	public static System.Collections.IEnumerator UnzipFileAsync(string zipPath, string targetDirectory, AsyncUnzipProgress progressCB, AsyncUnzipComplete completionCB)
	{
		bool debugOutput = false;
		
		// The entry count is read from the archive's central directory before streaming, so
		// progress has a total. Directory entries count as well, matching the loop.
		ZipFile zf = new ZipFile(zipPath);
		long fileCount = zf.Count;
		zf.Close();
		
		using(ZipInputStream s = new ZipInputStream(File.OpenRead(zipPath) ))
		{
			int fileIdx = 0;
			ZipEntry theEntry;
			while((theEntry = s.GetNextEntry()) != null)
			{
				if(debugOutput)
				{
					Logger.Log(nameof(ZipUtils), "Zip file entry: " + theEntry.Name);
				}
				
				string directoryName = Path.Combine(targetDirectory, Path.GetDirectoryName(theEntry.Name));
				string fileName      = Path.GetFileName(theEntry.Name);
				string filePath      = Path.Combine(directoryName, fileName);
				
				if(!IsEntryInsideDirectory(targetDirectory, directoryName, fileName, filePath))
				{
					Logger.LogError(nameof(ZipUtils), "Skipping zip entry outside target directory: " + theEntry.Name);
					fileIdx++;
					continue;
				}
				
				// create directory
				if(directoryName.Length > 0)
				{
					Directory.CreateDirectory(directoryName);
				}
				
				if(fileName != String.Empty)
				{
					//Note: You need to close the file stream after this is called, otherwise the file will not save properly.
					using(FileStream streamWriter = File.Create(filePath))
					{
						int size = 4096;
						byte[] data = new byte[4096];
						while(true)
						{
							size = s.Read(data, 0, data.Length);
							if(size > 0)
							{
								streamWriter.Write(data, 0, size);
							}
							else
							{
								break;
							}
						}
					}
				}
				
				progressCB.Invoke((float)fileIdx / (float)fileCount);
				fileIdx++;
				// Waiting for the end of the frame spreads extraction across frames.
				yield return new WaitForEndOfFrame();
			}
		}
		
		completionCB.Invoke();
	}
	
	/// <summary>
	/// Same rules as UnzipFile, reading from an in-memory archive with a 2048-byte buffer.
	/// </summary>
	public static void UnzipByteArray(byte[] buffer, string targetDirectory)
	{
		bool debugOutput = false;
		
		using(ZipInputStream s = new ZipInputStream(new MemoryStream(buffer)))
		{
			ZipEntry theEntry;
			while((theEntry = s.GetNextEntry()) != null)
			{
				if(debugOutput)
				{
					Logger.Log("Zip Utils", "Zip file entry: " + theEntry.Name);
				}
				
				string directoryName = Path.Combine(targetDirectory, Path.GetDirectoryName(theEntry.Name));
				string fileName      = Path.GetFileName(theEntry.Name);
				string filePath      = Path.Combine(directoryName, fileName);
				
				if(!IsEntryInsideDirectory(targetDirectory, directoryName, fileName, filePath))
				{
					Logger.LogError("Zip Utils", "Skipping zip entry outside target directory: " + theEntry.Name);
					continue;
				}
				
				// create directory
				if(directoryName.Length > 0)
				{
					Directory.CreateDirectory(directoryName);
				}
				
				if(fileName != String.Empty)
				{
					//Note: You need to close the file stream after this is called, otherwise the file will not save properly.
					using(FileStream streamWriter = File.Create(filePath))
					{
						int size = 2048;
						byte[] data = new byte[2048];
						while(true)
						{
							size = s.Read(data, 0, data.Length);
							if(size > 0)
							{
								streamWriter.Write(data, 0, size);
							}
							else
							{
								break;
							}
						}
					}
				}
			}
		}
	}
	
	public static System.Collections.IEnumerator UnzipByteArrayAsync(byte[] buffer, string targetDirectory, AsyncUnzipProgress progressCB, AsyncUnzipComplete completionCB)
	{
		bool debugOutput = false;
		
		// Extraction below opens a separate MemoryStream over the same buffer rather than reusing
		// this one.
		ZipFile zf = new ZipFile(new MemoryStream(buffer));
		long fileCount = zf.Count;
		zf.Close();
		
		using(ZipInputStream s = new ZipInputStream(new MemoryStream(buffer)))
		{
			int fileIdx = 0;
			ZipEntry theEntry;
			while((theEntry = s.GetNextEntry()) != null)
			{
				if(debugOutput)
				{
					Logger.Log("Zip Utils", "Zip file entry: " + theEntry.Name);
				}
				
				string directoryName = Path.Combine(targetDirectory, Path.GetDirectoryName(theEntry.Name));
				string fileName      = Path.GetFileName(theEntry.Name);
				string filePath      = Path.Combine(directoryName, fileName);
				
				if(!IsEntryInsideDirectory(targetDirectory, directoryName, fileName, filePath))
				{
					Logger.LogError("Zip Utils", "Skipping zip entry outside target directory: " + theEntry.Name);
					fileIdx++;
					continue;
				}
				
				// create directory
				if(directoryName.Length > 0)
				{
					Directory.CreateDirectory(directoryName);
				}
				
				if(fileName != String.Empty)
				{
					//Note: You need to close the file stream after this is called, otherwise the file will not save properly.
					using(FileStream streamWriter = File.Create(filePath))
					{
						int size = 2048;
						byte[] data = new byte[2048];
						while(true)
						{
							size = s.Read(data, 0, data.Length);
							if(size > 0)
							{
								streamWriter.Write(data, 0, size);
							}
							else
							{
								break;
							}
						}
					}
				}
				
				progressCB.Invoke((float)fileIdx / (float)fileCount);
				fileIdx++;
				yield return new WaitForEndOfFrame();
			}
		}
		
		completionCB.Invoke();
	}
	
	/// <summary>
	/// Packs every file under folderName, recursively, into outPathname and replaces any existing
	/// file there. Entry names are relative to folderName.
	/// </summary>
	public static void ZipDirectory(string outPathname, string folderName)
	{
		FileStream fs = File.Create(outPathname);
		ZipOutputStream zipStream = new ZipOutputStream(fs);
		zipStream.SetLevel(9); //0-9, 9 being the highest compression.
		
		// Skips the folder prefix and its separator, so "/logs" gives an offset of 6 and
		// "/logs/a.txt" becomes "a.txt". A trailing backslash or forward slash is taken as already present.
		int folderOffset = folderName.Length + ((folderName.EndsWith("\\") || folderName.EndsWith("/")) ? 0 : 1);
		
		CompressFolder(folderName, zipStream, folderOffset);
		
		// Must be set before Close so that closing the zip stream also closes fs.
		zipStream.IsStreamOwner = true;
		zipStream.Close();
	}
	
	private static void CompressFolder(string path, ZipOutputStream zipStream, int folderOffset)
	{
		// Files come before subfolders, and an empty folder adds no entry.
		string[] files = Directory.GetFiles(path);
		
		foreach (string filename in files)
		{
			FileInfo fi = new FileInfo(filename);
			
			string entryName = filename.Substring(folderOffset); // Makes the name in zip based on the folder
			entryName = ZipEntry.CleanName(entryName); // Removes drive from name and fixes slash direction
			ZipEntry newEntry = new ZipEntry(entryName);
			
			newEntry.DateTime = fi.LastWriteTime; // Note: unzip does not write timestamp or file attributes
			
			// To permit the zip to be unpacked by built-in extractor in WinXP and Server2003, WinZip 8, Java, and other older code,
			// you need to do one of the following: Specify UseZip64.Off, or set the Size.
			// If the file may be bigger than 4GB, or you do not need WinXP built-in compatibility, you do not need either,
			// but the zip will be in Zip64 format which not all utilities can understand.
			newEntry.Size = fi.Length;
			
			// Size is already set here, so it is written into the entry header.
			zipStream.PutNextEntry(newEntry);
			
			// Zip the file in buffered chunks
			// The "using" will close the stream even if an exception occurs
			byte[] buffer = new byte[4096];
			
			using (FileStream fsInput = File.OpenRead(filename))
			{
				StreamUtils.Copy(fsInput, zipStream, buffer);
			}
			// Each entry is finished before the next begins.
			zipStream.CloseEntry();
		}
		
		string[] folders = Directory.GetDirectories(path);
		foreach (string folder in folders)
		{
			// The same offset keeps the subfolder in nested names, for example "sub/b.txt".
			CompressFolder(folder, zipStream, folderOffset);
		}
	}
}
