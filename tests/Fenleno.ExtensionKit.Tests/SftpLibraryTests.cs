/*
 * Integration tests that drive the SFTP helpers (connection, directory, file and path operations,
 * and the file-transfer connection) against a live SSH server. xUnit builds a new instance for
 * each test, so each test gets its own connection and its own uniquely named folder under the
 * user's home, and Dispose removes that folder afterwards. Tests that write files all work under
 * "<folder>/sub", which is the layout Dispose expects to clear. The last test checks that a failed
 * login surfaces from the connection constructor.
 */
using System;
using System.Linq;
using Fenleno.ExtensionKit.Common.Sftp;
using Renci.SshNet.Common;
using Xunit;

namespace Fenleno.ExtensionKit.Tests
{
    // Fenleno.ExtensionKit.Common.Sftp: files over SFTP against the local openssh-server of .ci/services.sh (user sftptest on 127.0.0.1:22).
    public class SftpLibraryTests : IDisposable
    {
        /// <summary>
        /// The constructor connects at once: the wrong-password test gets its failure from this
        /// same constructor call.
        /// </summary>
        private readonly SftpConnection _connection = new SftpConnection("127.0.0.1", 22, "sftptest", "sftptest");
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so concurrent or repeated runs never
        /// share a folder.
        /// </summary>
        private readonly string _dir = "/home/sftptest/t" + Guid.NewGuid().ToString("N");

        /// <summary>
        /// Cleanup only runs when "/sub" exists, so tests that create nothing, such as the Combine
        /// and extension tests, leave the server untouched.
        /// </summary>
        public void Dispose()
        {
            if (_connection.Client.Exists(_dir + "/sub"))
            {
                // Files are deleted first and the directories after, inner to outer, because a
                // directory must be empty before it can be removed.
                foreach (var entry in _connection.Client.ListDirectory(_dir + "/sub").Where(e => !e.IsDirectory)) _connection.Client.DeleteFile(entry.FullName);
                _connection.Client.DeleteDirectory(_dir + "/sub");
                _connection.Client.DeleteDirectory(_dir);
            }
            _connection.Client.Disconnect();
        }

        [Fact]
        public void FileIsWrittenListedAndReadBack()
        {
            var dirs = new DirectoryOperations(_connection);
            var files = new FileOperations(_connection);
            dirs.Create(_dir + "/sub");
            files.Create(_dir + "/sub/hello.txt", "hello sftp");
            files.Create(_dir + "/sub/data.bin", new byte[] { 1, 2, 3 });

            // The listing order from the server is not fixed, so it is sorted before comparing;
            // the entries come back as full paths.
            Assert.Equal(new[] { _dir + "/sub/data.bin", _dir + "/sub/hello.txt" }, dirs.GetFiles(_dir + "/sub").OrderBy(f => f));
            Assert.Equal(new[] { _dir + "/sub/hello.txt" }, dirs.GetFiles(_dir + "/sub", "*.txt"));
            Assert.Equal("hello sftp", files.ReadText(_dir + "/sub/hello.txt"));
            Assert.Equal(new byte[] { 1, 2, 3 }, files.ReadBytes(_dir + "/sub/data.bin"));
        }

        [Fact]
        public void ExistingFilesAndMissingFoldersFollowTheirRules()
        {
            var dirs = new DirectoryOperations(_connection);
            var files = new FileOperations(_connection);
            dirs.Create(_dir + "/sub");
            files.Create(_dir + "/sub/a.txt", "first");
            // With overwrite false, the second write is skipped without an error and the first
            // content stays.
            files.Create(_dir + "/sub/a.txt", "second", overwrite: false);
            Assert.Equal("first", files.ReadText(_dir + "/sub/a.txt"));

            // Each helper's Exists checks one kind of entry: a file path is not reported as a
            // directory.
            Assert.False(dirs.Exists(_dir + "/sub/a.txt"));
            Assert.True(files.Exists(_dir + "/sub/a.txt"));
            // Listing a folder that does not exist gives an empty result rather than an exception.
            Assert.Empty(dirs.GetFiles(_dir + "/missing"));
        }

        [Fact]
        public void SubdirectoriesAreListedWithoutTheCurrentAndParentEntries()
        {
            var dirs = new DirectoryOperations(_connection);
            dirs.Create(_dir + "/sub/inner");
            try
            {
                Assert.Equal(new[] { _dir + "/sub/inner" }, dirs.GetSubdirectories(_dir + "/sub"));
                Assert.Equal(new[] { _dir + "/sub/inner" }, dirs.GetSubdirectories(_dir + "/sub", "*"));
                // "sub" holds no files here, so the combined listing contains only the one
                // subdirectory.
                Assert.Equal(new[] { _dir + "/sub/inner" }, dirs.GetFilesAndSubdirectories(_dir + "/sub"));
            }
            finally { _connection.Client.DeleteDirectory(_dir + "/sub/inner"); }
        }

        [Fact]
        public void CombineKeepsTheBaseBeforeAPartStartingWithAOneLetterFolder()
        {
            // A first segment like "c" is not taken for a drive letter, so the base stays in
            // front: "<folder>" + "c/report.txt" gives "<folder>/c/report.txt".
            Assert.Equal(_dir + "/c/report.txt", new PathOperations(_connection).Combine(_dir, "c/report.txt"));
        }

        [Fact]
        public void ExtensionComesFromTheFileNameOnly()
        {
            // FileSystemConnection is built from SftpServerSettings and disposed by the using
            // declaration at the end of the test.
            using var connection = new Fenleno.ExtensionKit.Common.FileTransfer.FileSystemConnection(
                new Fenleno.ExtensionKit.Common.FileTransfer.Config.SftpServerSettings { Host = "127.0.0.1", Port = 22, Username = "sftptest", Password = "sftptest" });

            Assert.Equal("pdf", connection.GetExtension(_dir + "/sub/report.pdf"));
            Assert.Equal("", connection.GetExtension(_dir + "/sub/README"));
            // A dot in a folder name does not count; only the last path segment is examined.
            Assert.Equal("", connection.GetExtension(_dir + "/in.2024/README"));
        }

        [Fact]
        public void FileNameWithoutExtensionKeepsTheDotsBeforeTheExtension()
        {
            using var connection = new Fenleno.ExtensionKit.Common.FileTransfer.FileSystemConnection(
                new Fenleno.ExtensionKit.Common.FileTransfer.Config.SftpServerSettings { Host = "127.0.0.1", Port = 22, Username = "sftptest", Password = "sftptest" });

            // Only the last dot splits off the extension, so "report.v2.pdf" gives "report.v2".
            Assert.Equal("report.v2", connection.GetFileNameWithoutExtension(_dir + "/sub/report.v2.pdf"));
        }

        [Fact]
        public void WrongPasswordFailsToConnect()
        {
            // Assert.Throws requires the exact type, so the constructor must throw a plain
            // Exception that wraps the authentication failure.
            var e = Assert.Throws<Exception>(() => new SftpConnection("127.0.0.1", 22, "sftptest", "wrong"));
            Assert.IsType<SshAuthenticationException>(e.InnerException);
        }
    }
}
