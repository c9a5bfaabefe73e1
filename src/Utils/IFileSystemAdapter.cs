/*
 * Abstracts file and directory operations behind one interface: opening read and write streams,
 * checking existence, measuring length, moving, creating and deleting. Directory size is offered
 * in both blocking and Task-based forms.
 */
using System.IO;
using System.Threading.Tasks;

namespace GaldaLin.TouchApp.Viewer.Utils
{
	public interface IFileSystemAdapter
	{
		Stream OpenWrite(string filePath);

		Stream OpenRead(string filePath);

		bool FileExists(string filePath);

		long FileLength(string filePath);

		void MoveFile(string sourceFile, string destFile);

		void DeleteFile(string filePath);

		void CreateDirectory(string dirPath);

		bool DirectoryExists(string dirPath);

		void DeleteDirectory(string dirPath);

		long SizeOfDirectory(string dirPath);

		Task<long> SizeOfDirectoryAsync(string dirPath);
	}
}
