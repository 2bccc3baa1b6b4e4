/*
 * Removes directory trees and metadata files after clearing attributes that would block deletion,
 * and copies files through the Win32 CopyFileEx call with optional progress reporting. The
 * overloads of CopyFile narrow down to one FileInfo version, which checks its arguments and
 * demands permissions. That version then wraps the caller's callback in a CopyProgressData object,
 * whose method matches the native progress routine. ForceDeleteFiles hands directories to
 * ForceDeleteDirectory, and both delete plain files the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Collections;
using System.Security.Permissions;
using System.Security;
using Valdemex.Update;

namespace Valdemex.Utils
{
	public sealed class IoUtils
	{
		public enum ExceptionCode : int
		{
			/// <summary>
			/// The unchecked cast keeps the HRESULT bit pattern, which does not fit a positive int.
			/// </summary>
			InsufficientDiskSpace = unchecked((int)0x80070070),
		}

		public static ExceptionCode GetIoExceptionCode(IOException ioEx)
		{
			// The cast does not check the value, so any HRESULT comes back, including ones with no
			// named member.
			return (ExceptionCode)Marshal.GetHRForException(ioEx);
		}

		public static void CreateDirectoryStructure(string path)
		{
			// Only the parent of the path is created, so for "C:\a\b\f.txt" the folders up to
			// C:\a\b are made, and f.txt is not.
			var dir = Path.GetDirectoryName(path);
			if (!Directory.Exists(dir))
				Directory.CreateDirectory(dir);
		}

		public static void ForceDeleteDirectory(string path)
		{
			ForceDeleteDirectory(path, new string[0]);
		}

		static bool IsPartOf(string[] folders, string path)
		{
			foreach (var folder in folders)
				if (folder.Equals(path, StringComparison.CurrentCultureIgnoreCase))
					return true;

			return false;
		}

		public static void ForceDeleteDirectory(string path, string[] ignoreFolders)
		{
			// cleanupDirectories collects every folder visited, so they can be removed later in
			// reverse order.
			Stack<DirectoryInfo> cleanupDirectories = new Stack<DirectoryInfo>();
			Stack<DirectoryInfo> directoryStack = new Stack<DirectoryInfo>();
			directoryStack.Push(new DirectoryInfo(path));
			while (directoryStack.Count > 0)
			{
				DirectoryInfo currentDirectory = directoryStack.Pop();
				cleanupDirectories.Push(currentDirectory);
				currentDirectory.Attributes = currentDirectory.Attributes & ~(FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Archive);
				DirectoryInfo[] subDirectories = currentDirectory.GetDirectories();
				foreach (DirectoryInfo subDirectory in subDirectories)
				{
					// An ignored subfolder is never pushed, so nothing inside it is visited or
					// deleted.
					if (!ignoreFolders.Contains(subDirectory.FullName))
						directoryStack.Push(subDirectory);
				}

				// Clear read-only, hidden and archive flags for all files in folder, then delete them.
				FileInfo[] files = currentDirectory.GetFiles();
				foreach (FileInfo file in files)
				{
					file.Attributes = file.Attributes & ~(FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Archive);
					try
					{
						file.Delete();
					}
					catch (UnauthorizedAccessException unAuthex)
					{
						// The new exception's message is the file's full path, and the original
						// error is kept as the inner exception.
						throw new UnauthorizedAccessException(file.FullName, unAuthex);
					}
					catch (Exception ex)
					{
						throw new Exception(file.FullName, ex);
					}
				}
			}

			// Now we have a list of all folders we need to delete. So lets start
			// deleting from the most nested one to the top most folder that we wanted
			// to cleanup.
			while (cleanupDirectories.Count > 0)
			{
				// Parents are pushed before their children, so popping gives the deepest folder
				// first. For A holding B holding C, the pushes are A, B, C and the deletes are C,
				// B, A.
				DirectoryInfo currentDirectory = cleanupDirectories.Pop();
				// Folders in the ignore list are kept, and so are their ancestors, which are not
				// empty while they still hold a kept folder.
				if (!IsPartOf(ignoreFolders, currentDirectory.FullName) && currentDirectory.GetFileSystemInfos().Length == 0)
					currentDirectory.Delete(true);
			}
		}

		public static void ForceDeleteFiles(string[] fileNames, string baseDir)
		{
			// With no baseDir, the metadata folder name is used as a path relative to the current
			// directory.
			string dir = !String.IsNullOrEmpty(baseDir) ? Path.Combine(baseDir, ApplicationConfig.MetadataDirectoryName) : ApplicationConfig.MetadataDirectoryName;

			foreach (string fileOrDir in fileNames)
			{
				// Each name is joined under the metadata folder with a backslash, so a name may
				// also point at a subfolder, which is then removed as a whole tree.
				string file = String.Concat(dir, @"\", fileOrDir);
				if (Directory.Exists(file))
				{
					ForceDeleteDirectory(file);
					continue;
				}
				// if it is an existing file, clear read-only, hidden and archive attributes, then delete file
				FileInfo fileInfo = new FileInfo(file);
				if (!fileInfo.Exists)
					continue;

				// Clearing ReadOnly first lets Delete succeed on files that would otherwise be
				// refused.
				fileInfo.Attributes = fileInfo.Attributes & ~(FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Archive);
				try
				{
					fileInfo.Delete();
				}
				catch (UnauthorizedAccessException unAuthex)
				{
					throw new UnauthorizedAccessException(fileInfo.FullName, unAuthex);
				}
				catch (Exception ex)
				{
					throw new Exception(fileInfo.FullName, ex);
				}
			}
		}

		public static void CopyFile(string source, string destination, CopyFileOptions options, CopyFileCallback callback, object state)
		{
			CopyFile(new FileInfo(source), new FileInfo(destination), options, callback, state);
		}

		public static void CopyFile(FileInfo source, FileInfo destination)
		{
			CopyFile(source, destination, CopyFileOptions.None);
		}

		public static void CopyFile(FileInfo source, FileInfo destination, CopyFileOptions options)
		{
			CopyFile(source, destination, options, null);
		}

		public static void CopyFile(FileInfo source, FileInfo destination, CopyFileOptions options, CopyFileCallback callback)
		{
			CopyFile(source, destination, options, callback, null);
		}

		public static void CopyFile(FileInfo source, FileInfo destination, CopyFileOptions options, CopyFileCallback callback, object state)
		{
			if (source == null)
				throw new ArgumentNullException("source");

			if (destination == null)
				throw new ArgumentNullException("destination");

			// Any bit outside 1, 2 and 8 is rejected. For example, 4 or 16 throws before any
			// copying starts.
			if ((options & ~(CopyFileOptions.FailIfDestinationExists | CopyFileOptions.Restartable | CopyFileOptions.AllowDecryptedDestination)) != 0)
				throw new ArgumentOutOfRangeException("options");

			// Both permission demands run before the native call, so a denied demand stops the
			// copy with nothing written.
			new FileIOPermission(FileIOPermissionAccess.Read, source.FullName).Demand();
			new FileIOPermission(FileIOPermissionAccess.Write, destination.FullName).Demand();

			CopyProgressRoutine copyProgressHandler = null;
			// With no callback, null is passed, and CopyFileEx copies without reporting progress.
			if (callback != null)
				copyProgressHandler = new CopyProgressData(source, destination, callback, state).Callback;

			bool cancel = false;
			// CopyFileEx returns false on failure. The parameterless Win32Exception then reads the
			// last Win32 error, which the import records through SetLastError.
			if (!CopyFileEx(source.FullName, destination.FullName, copyProgressHandler, IntPtr.Zero, ref cancel, (int)options))
				throw new IOException(new Win32Exception().Message);
		}

		private sealed class CopyProgressData
		{
			private CopyFileCallback callback;
			private FileInfo source;
			private FileInfo destination;
			private object state;

			public CopyProgressData(FileInfo source, FileInfo destination, CopyFileCallback callback, object state)
			{
				this.source = source;
				this.destination = destination;
				this.callback = callback;
				this.state = state;
			}

			/// <summary>
			/// Adapts the native progress routine to CopyFileCallback, passing on only the totals
			/// and dropping the per-stream arguments. The action returned is cast to the int that
			/// CopyFileEx reads.
			/// </summary>
			public int Callback(long totalFileSize, long totalBytesTransferred, long streamSize, long streamBytesTransferred, int streamNumber, int callbackReason, IntPtr sourceFile, IntPtr destinationFile, IntPtr data)
			{
				return (int)callback(source, destination, state, totalFileSize, totalBytesTransferred);
			}
		}

		/// <summary>
		/// The values 0 to 3 match the Windows progress codes for continue, cancel, stop and quiet.
		/// </summary>
		public enum CopyFileCallbackAction
		{
			Continue = 0,
			Cancel = 1,
			Stop = 2,
			Quiet = 3
		}

		/// <summary>
		/// Each member is the matching CopyFileEx flag bit, so the options are passed to the native
		/// call unchanged.
		/// </summary>
		[Flags]
		public enum CopyFileOptions
		{
			None = 0,
			FailIfDestinationExists = 1,
			Restartable = 2,
			AllowDecryptedDestination = 8,
			All = FailIfDestinationExists | Restartable | AllowDecryptedDestination
		}

		public delegate CopyFileCallbackAction CopyFileCallback(FileInfo source, FileInfo destination, object state, long totalFileSize, long totalBytesTransferred);

		private delegate int CopyProgressRoutine(long totalFileSize, long totalBytesTransferred, long streamSize, long streamBytesTransferred, int streamNumber, int callbackReason, IntPtr sourceFile, IntPtr destinationFile, IntPtr data);

		[DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Auto), SuppressUnmanagedCodeSecurity]
		static extern bool CopyFileEx(string existingFileName, string newFileName, CopyProgressRoutine progressRoutine, IntPtr data, ref bool cancel, int copyFileFlags);

		internal static bool IsFile<T>(T zipEntry) where T : ICSharpCode.SharpZipLib.Zip.ZipEntry
		{
			return zipEntry.IsFile;
		}

		internal static void WriteByte<T>(T binaryWriter, byte[] bytes) where T : BinaryWriter
		{
			binaryWriter.Write(bytes);
		}

		internal static void DeleteFile<T>(T file) where T : class
		{
			// The object is converted with "as String" before it is passed to File.Delete.
			File.Delete(file as String);
		}
	}
}
