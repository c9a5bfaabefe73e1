/*
 * Implements IFileSystemAdapter directly on System.IO, shared through one static Instance.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace GaldaLin.TouchApp.Viewer.Utils
{
	public class DefaultFileSystemAdapter : IFileSystemAdapter
	{
		public static IFileSystemAdapter Instance { get; } = new DefaultFileSystemAdapter ();

		/// <summary>
		/// File.Create truncates a file that already exists.
		/// </summary>
		public Stream OpenWrite (string filePath) => File.Create (filePath);

		public Stream OpenRead (string filePath) => File.OpenRead (filePath);

		public bool FileExists (string filePath) => File.Exists (filePath);

		public long FileLength (string filePath) => new FileInfo (filePath).Length;

		public void MoveFile (string sourceFile, string destFile)
		{
			// File.Move throws when the target exists, so the old target is deleted first. The two
			// steps are not atomic.
			if (File.Exists (destFile))
			{
				File.Delete (destFile);
			}
			File.Move (sourceFile, destFile);
		}

		public void DeleteFile (string filePath) => File.Delete (filePath);

		public void CreateDirectory (string dirPath) => Directory.CreateDirectory (dirPath);

		public bool DirectoryExists (string dirPath) => Directory.Exists (dirPath);

		/// <summary>
		/// Recursive: all files and subfolders go too.
		/// </summary>
		public void DeleteDirectory (string dirPath) => Directory.Delete (dirPath, true);

		public long SizeOfDirectory (string dirPath)
		{
			// A missing directory counts as 0 instead of throwing, and files in every subfolder
			// are summed.
			return Directory.Exists (dirPath) ? new DirectoryInfo (dirPath).EnumerateFiles ("*", SearchOption.AllDirectories).Sum (f => f.Length) : 0;
		}

		public Task<long> SizeOfDirectoryAsync (string dirPath) => Task.Run (() => SizeOfDirectory (dirPath));
	}
}
