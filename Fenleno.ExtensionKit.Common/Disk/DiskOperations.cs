/*
 * Public disk helpers check their arguments and, where a folder and a file name are given, combine
 * them. They then pick a private overload. When authentication is on, that overload runs inside a
 * using block holding an Impersonator built from the DiskAuthentication values; otherwise it runs
 * directly. Each private overload checks its path again and ends in Directory.CreateDirectory,
 * File.Exists, Path.GetFullPath or a copy into a FileStream. Blank arguments raise
 * ArgumentNullException at the public level and a plain Exception at the private level.
 */
using System;
using System.IO;

namespace Fenleno.ExtensionKit.Common.Disk
{
    using ExtensionKit.Common.Config;
    using Serilog;

    public static class DiskOperations
    {
		public static void CreateDirectory(string directory, bool useAuthentication, DiskAuthentication authentication = null)
		{
			if (String.IsNullOrWhiteSpace(directory))
			{
				throw new ArgumentNullException("directory", "Folder path not set.");
			}

			// A null authentication passes this point and is rejected by the private overload with
			// a plain Exception.
			if (useAuthentication)
			{
				CreateDirectory(directory, authentication);
			}
			else
			{
				CreateDirectory(directory);
			}
		}

		public static bool FileExists(string filename, string directory, bool useAuthentication, DiskAuthentication authentication = null)
		{
			if (String.IsNullOrWhiteSpace(directory))
			{
				throw new ArgumentNullException("directory", "Folder not set.");
			}

			if (String.IsNullOrWhiteSpace(filename))
			{
				throw new ArgumentNullException("filename", "File not set.");
			}

			// For example, directory C:\Exports and filename a.pdf give C:\Exports\a.pdf; a rooted
			// filename replaces the directory entirely.
			var path = Path.Combine(directory, filename);

			var fileExists = useAuthentication ? 
				FileExists(path, authentication) :
				FileExists(path);

			// Only the file name is logged, not the combined path.
			Log.Verbose(fileExists ? "File {File} exists." : "File {File} does not exist.", filename);

			return fileExists;
		}

		public static string GetFullPath(string path, bool useAuthentication, DiskAuthentication auth = null)
		{
			if (String.IsNullOrWhiteSpace(path))
			{
				throw new ArgumentNullException("path", "Path not set.");
			}

			if (useAuthentication)
			{
				return GetFullPath(path, auth);
			}

			return GetFullPath(path);
		}

		/// <summary>
		/// An extension on Stream that returns the combined path, so callers know where the data
		/// was written.
		/// </summary>
		public static string Save(this Stream data, string filename, string directory, FileMode fileMode)
		{
			if (String.IsNullOrWhiteSpace(directory))
			{
				throw new ArgumentNullException("directory", "Folder not set.");
			}

			if (String.IsNullOrWhiteSpace(filename))
			{
				throw new ArgumentNullException("filename", "File not set.");
			}

			var path = Path.Combine(directory, filename);

			Save(data, path, fileMode);

			Log.Verbose("Created file {File}.", filename);

			return path;
		}

		static void CreateDirectory(string directory, DiskAuthentication auth)
		{
			if (auth == null)
			{
				throw new Exception("Authentication not set.");
			}

			// The Impersonator is disposed when the block ends, so it spans only the inner
			// CreateDirectory call.
			using (var _ = new Impersonator(auth.Domain, auth.Username, auth.Password))
			{
				CreateDirectory(directory);
			}
		}

		static void CreateDirectory(string directory)
		{
			if (String.IsNullOrWhiteSpace(directory))
			{
				throw new Exception("Path not set.");
			}

			// Creates any missing parent folders and does nothing if the folder already exists.
			Directory.CreateDirectory(directory);
		}

		static bool FileExists(string path, DiskAuthentication auth)
		{
			if (auth == null)
			{
				throw new Exception("Authentication not set.");
			}

			using (var _ = new Impersonator(auth.Domain, auth.Username, auth.Password))
			{
				return FileExists(path);
			}
		}

		static bool FileExists(string path)
		{
			if (String.IsNullOrWhiteSpace(path))
			{
				throw new Exception("Path not set.");
			}

			// Returns false, without throwing, for a directory path or an inaccessible file.
			return File.Exists(path);
		}

		static string GetFullPath(string path, DiskAuthentication auth)
		{
			if (auth == null)
			{
				throw new Exception("Authentication not set.");
			}

			using (var _ = new Impersonator(auth.Domain, auth.Username, auth.Password))
			{
				return GetFullPath(path);
			}
		}

		static string GetFullPath(string path)
		{
			if (String.IsNullOrWhiteSpace(path))
			{
				throw new Exception("Path not set.");
			}

			// Relative paths resolve against the process's current directory.
			return Path.GetFullPath(path);
		}

		static void Save(Stream data, string path, FileMode fileMode, DiskAuthentication auth)
		{
			if (auth == null)
			{
				throw new Exception("Authentication not set.");
			}

			using (var _ = new Impersonator(auth.Domain, auth.Username, auth.Password))
			{
				Save(data, path, fileMode);
			}
		}

		static void Save(Stream data, string path, FileMode fileMode)
		{
			if (String.IsNullOrWhiteSpace(path))
			{
				throw new Exception("Path not set.");
			}

			// The file is opened before the null check, so a null data with FileMode.Create still
			// leaves an empty file.
			using (var stream = new FileStream(path, fileMode))
			{
				if (data == null)
				{
					return;
				}

				// Copies from data's current position to its end, so a stream that was already
				// read must be rewound first.
				data.CopyTo(stream);
			}
		}
	}
}
