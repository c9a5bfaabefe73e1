using System;
using System.IO;
using System.Threading.Tasks;

namespace GaldaLin.TouchApp.Viewer
{
    /// <summary>
    /// represents a file in a temporary, unique location on disk
    /// </summary>
    public class TempCacheFile
    {
        public string FilePath { get; protected set; }

        /// <summary>
        /// Wraps a file that already exists at path without copying it. An empty or all-whitespace
        /// path throws ArgumentNullException, the same as null.
        /// </summary>
        protected TempCacheFile(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) throw new ArgumentNullException("path");
            FilePath = path;
        }

        /// <summary>
        /// Copies the data in a readable stream to a new, unique, temporary cache location
        /// </summary>
        /// <param name="data">readable stream with data</param>
        public TempCacheFile(Stream data)
        {
            if (data == null) throw new ArgumentNullException("data");
            if (!data.CanRead) throw new ArgumentException("Stream is not readable", "data");

            // This blocks until the whole stream has been copied to disk.
            FilePath = WriteStreamSync(data);
        }

        /// <summary>
        /// Copies the data in a readable stream to a new, unique, temporary cache location
        /// </summary>
        /// <param name="data">readable stream with data</param>
        /// <param name="disposeStream">if true, call Dispose() on <paramref name="data"/> when done copying it</param>
        public static Task<TempCacheFile> CreateAsync(Stream data, bool disposeStream = false)
        {
            if (data == null) throw new ArgumentNullException("data");
            if (!data.CanRead) throw new ArgumentException("Stream is not readable", "data");

            // The continuation runs on the thread that finishes the write. The stream is disposed
            // whether the write succeeded or failed, and before any exception is rethrown.
            return WriteStreamAsync(data).ContinueWith(t =>
            {
                if (disposeStream && data != null) data.Dispose();
                // t.Exception is an AggregateException, so an awaiting caller receives the wrapper
                // rather than the original exception type.
                if (t.IsFaulted) throw t.Exception;

                return new TempCacheFile(t.Result);
            }, TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>
        /// Copies a stream to a unique, "unknown" location, returning a full path the the file
        /// </summary>
        /// <param name="data">readable data stream</param>
        /// <returns>full path to the newly created file</returns>
        protected static string WriteStreamSync(Stream data)
        {
            if (data == null) throw new ArgumentNullException("data");
            if (!data.CanRead) throw new ArgumentException("Stream is not readable", "data");

            var tempDir = Cache.TempPath;
            AppCore.FileSys.CreateDirectory(tempDir);

            var fPath = AppCore.GetUniqueFilePath(tempDir);

            try
            {
                // Disposing the file stream before returning releases the handle, so the caller
                // can move or delete the file at once.
                using (var fs = AppCore.FileSys.OpenWrite(fPath))
                {
                    data.CopyTo(fs);
                }
            }
            catch (Exception e)
            {
                // try to delete the file
                // if we opened it with a different shared mode then this will fail
                // in that event we still want to rethrow the original exception
                // so wrap this in a try/catch
                try
                {
                    // Removes the partly written file so a failed copy leaves nothing behind in
                    // the temp directory.
                    AppCore.FileSys.DeleteFile(fPath);
                }
                catch (IOException) { } // IO errors
                catch (UnauthorizedAccessException) { } // user denied permissions
                catch (Exception del) // anything else
                {
                    // Only failures other than IO or permission errors get here. Both the write
                    // error and the delete error are reported together, so the write error is not
                    // lost.
                    throw new AggregateException("Exception writing temporary file and again when trying to delete it", e, del);
                }

                // A bare throw keeps the original stack trace of the write failure.
                throw;
            }

            return fPath;
        }

        /// <summary>
        /// Copies a stream to a unique, "unknown" location, returning a full path the the file
        /// </summary>
        /// <param name="data">readable data stream</param>
        /// <returns>full path to the newly created file</returns>
        protected static async Task<string> WriteStreamAsync(Stream data)
        {
            if (data == null) throw new ArgumentNullException("data");
            if (!data.CanRead) throw new ArgumentException("Stream is not readable", "data");

            var tempDir = Cache.TempPath;
            AppCore.FileSys.CreateDirectory(tempDir);

            var fPath = AppCore.GetUniqueFilePath(tempDir);

            try
            {
                using (var fs = AppCore.FileSys.OpenWrite(fPath))
                {
                    await data.CopyToAsync(fs);
                }
            }
            catch (Exception e)
            {
                // try to delete the file
                // if we opened it with a different shared mode then this will fail
                // in that event we still want to rethrow the original exception
                // so wrap this in a try/catch
                try
                {
                    AppCore.FileSys.DeleteFile(fPath);
                }
                catch (IOException) { } // IO errors
                catch (UnauthorizedAccessException) { } // user denied permissions
                catch (Exception del) // anything else
                {
                    throw new AggregateException("Exception writing temporary file and again when trying to delete it", e, del);
                }

                throw;
            }

            return fPath;
        }

        //--- Utility Methods ---//

        /// <summary>
        /// attempt to delete the underlying file, ignoring errors if it fails
        /// </summary>
        public virtual void DeleteFile()
        {
            // After a move or an earlier delete, FilePath is null, so calling this again does
            // nothing.
            if (string.IsNullOrWhiteSpace(FilePath)) return;

            try
            {
                AppCore.FileSys.DeleteFile(FilePath);
            }
            catch (IOException) // IO errors
            {
            }
            catch (ArgumentException) // if path is null, empty, or all whitespace
            {
            }
            catch (NotSupportedException) // ill-formatted path -- usually can't happen as we'd have already thrown ArgumentException
            {
            }
            catch (UnauthorizedAccessException) // user denied permissions
            {
            }

            // Cleared even when the delete failed, so a later call does not try again.
            FilePath = null;
        }

        /// <summary>
        /// passes the host of the specified uri to MoveToNewCacheFile(hostName)
        /// </summary>
        public virtual string MoveToNewCacheFile(Uri uri)
        {
            if (uri == null) throw new ArgumentNullException("uri");
            if (!uri.IsAbsoluteUri) throw new ArgumentOutOfRangeException("uri", "Uri must be absolute");

            // Only the host is kept; the path, query and port of the uri are dropped.
            var relativePath = uri.Host;

            return MoveToNewCacheFile(relativePath);
        }

        /// <summary>
        /// moves the temporary file into the cache with a new name
        /// </summary>
        /// <param name="hostName">host the file came from</param>
        /// <returns>the new path to the file in the cache</returns>
        public virtual string MoveToNewCacheFile(string hostName)
        {
            // A second move, or a move after DeleteFile, throws here because FilePath was cleared.
            if (string.IsNullOrWhiteSpace(FilePath) || !AppCore.FileSys.FileExists(FilePath)) throw new InvalidOperationException("Temporary file no longer exists");

            // May eventually want to change this, but for now I'm keeping all cached files in a new directory
            // to make future changes easier
            var baseDir = "new";
            var dirPath = Path.Combine(Cache.CachePath, baseDir);
            AppCore.FileSys.CreateDirectory(dirPath);

            var newFName = AppCore.GetUniqueFileName(dirPath);

            AppCore.FileSys.MoveFile(FilePath, Path.Combine(dirPath, newFName));
            // The file now belongs to the cache, so a later DeleteFile on this object does
            // nothing.
            FilePath = null;

            // The result is relative to Cache.CachePath and starts with the "new" directory name.
            return Path.Combine(baseDir, newFName);
        }
    }
}
