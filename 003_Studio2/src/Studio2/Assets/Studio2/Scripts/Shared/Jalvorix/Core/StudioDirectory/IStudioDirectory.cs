/*
 * An interface that lists the files and subdirectories at a path as System.IO info arrays.
 */
using System.IO;

namespace Jalvorix
{
	public interface IStudioDirectory
	{
		FileInfo[] GetFiles(string path);
		DirectoryInfo[] GetDirectories(string path);
	}
}
