/*
 * Exercises FileUtils on a fresh temporary root for each test: nested folders, copying, syncing,
 * date-filtered copying, gzip round trips, safe file names, sizes on disk, stream padding and
 * drive space. The helpers are given paths built with backslashes, while the checks read back
 * through Path.Combine. Tree turns a folder into a sorted list of relative paths and file
 * contents, so two folders compare in one assert.
 */
using System;
using System.Collections;
using System.IO;
using NUnit.Framework;

namespace SelnoVan.Tests
{
	/// <summary>Paths are joined with backslashes, as the program does (MONO_IOMAP=all).</summary>
	[TestFixture]
	public class FileUtilsTests
	{
		private string _Root;

		[SetUp]
		public void SetUp()
		{
			_Root = Site.TempDir();
		}

		private string MakeFile(string path, string text)
		{
			// Takes the folder part up to the last backslash, so callers must pass a path with at
			// least one.
			FileUtils.CreateDir(path.Substring(0, path.LastIndexOf('\\')));
			File.WriteAllText(path, text);
			return path;
		}

		private static string[] Tree(string dir)
		{
			ArrayList names = new ArrayList();
			foreach (string entry in Directory.GetFileSystemEntries(dir, "*", SearchOption.AllDirectories))
				names.Add(entry.Substring(dir.Length) + (File.Exists(entry) ? "=" + File.ReadAllText(entry) : ""));
			names.Sort();
			return (string[])names.ToArray(typeof(string));
		}

		[Test]
		public void CreateDirBuildsMissingParents()
		{
			Assert.IsTrue(FileUtils.CreateDir(_Root + @"\a\b\c\"));
			Assert.IsTrue(Directory.Exists(Path.Combine(_Root, "a/b/c")));
			// A path with no backslash has no folder part to build, and gives false.
			Assert.IsFalse(FileUtils.CreateDir("nobackslash"));
		}

		[Test]
		public void CopyDirAndSyncDirectoriesLeaveTheTargetLikeTheSource()
		{
			string src = _Root + @"\src";
			MakeFile(src + @"\one.txt", "1");
			MakeFile(src + @"\sub\two.txt", "2");
			string sync = _Root + @"\sync";
			MakeFile(sync + @"\stale.txt", "x");
			MakeFile(sync + @"\old\three.txt", "3");

			Assert.IsTrue(FileUtils.CopyDir(src, _Root + @"\copy"));
			// Sync must remove stale.txt and the old folder, not only copy, for the tree to match
			// src below.
			Assert.IsTrue(FileUtils.SyncDirectories(src, sync));
			// The target folder does not exist, so the copy fails instead of creating it.
			Assert.IsFalse(FileUtils.CopyFileIfNew(src + @"\one.txt", _Root + @"\missing\one.txt"));

			Assert.AreEqual(Tree(Path.Combine(_Root, "src")), Tree(Path.Combine(_Root, "copy")));
			Assert.AreEqual(Tree(Path.Combine(_Root, "src")), Tree(Path.Combine(_Root, "sync")));
		}

		[Test]
		public void CopyNewFilesSkipsFilesOlderThanTheDate()
		{
			string src = _Root + @"\src";
			// Dated 2000, before the 2010 cut-off, so only new.txt, written now, is copied; its
			// sub folder is made along the way.
			File.SetLastWriteTimeUtc(MakeFile(src + @"\old.txt", "o"), new DateTime(2000, 1, 1));
			MakeFile(src + @"\sub\new.txt", "n");
			bool stop = false;

			Assert.IsTrue(FileUtils.CopyNewFiles(src, _Root + @"\dst", ref stop, new DateTime(2010, 1, 1), false));
			Assert.AreEqual(new string[] { "/sub", "/sub/new.txt=n" }, Tree(Path.Combine(_Root, "dst")));
		}

		[Test]
		public void CopyCompressThenDecompressGivesBackTheBytes()
		{
			string file = MakeFile(_Root + @"\data.txt", "some text to pack");
			FileUtils.CreateDir(_Root + @"\packed");

			Assert.IsTrue(FileUtils.CopyCompress(file, _Root + @"\packed"));
			// CopyCompress names its output after the source plus ".gzip"; true makes Decompress
			// delete that file once it is unpacked.
			Assert.IsTrue(FileUtils.Decompress(_Root + @"\packed\data.txt.gzip", true));
			Assert.AreEqual("some text to pack", File.ReadAllText(_Root + @"\packed\data.txt"));
			Assert.IsFalse(File.Exists(_Root + @"\packed\data.txt.gzip"));
		}

		[Test]
		public void SafeFileNames()
		{
			// Space is 0x20 and dot 0x2e, so each comes out as its hex code between dashes, while
			// letters, underscore and dash pass through.
			Assert.AreEqual("a-20-b-2e-c_d-e", FileUtils.MakeFileNameSafe("a b.c_d-e"));
			// CON is a reserved device name, so it is rewritten even though its letters are plain.
			Assert.AreEqual("c-o-n-", FileUtils.MakeFileNameSafe("CON"));
			Assert.AreEqual("e-m-p-t-y", FileUtils.MakeFileNameSafe(null));
			Assert.IsTrue(FileUtils.IsSafeFileName("photo_1-a.jpg"));
			Assert.IsFalse(FileUtils.IsSafeFileName("nul"));
			Assert.IsFalse(FileUtils.IsSafeFileName("a..jpg"));
			Assert.IsFalse(FileUtils.IsSafeFileName("a b.jpg"));
			Assert.IsFalse(FileUtils.IsSafeFileName(""));
		}

		[Test]
		public void FileSizeOnDiskAddsTheRecordAndRoundsTo4096()
		{
			// 3968 plus a 128-byte record is exactly 4096; one byte more, 3969 + 128 = 4097,
			// spills into a second block and gives 8192.
			Assert.AreEqual(4096, FileUtils.GetFileSizeOnDisk(MakeFile(_Root + @"\2.txt", new string('x', 3968))));
			Assert.AreEqual(8192, FileUtils.GetFileSizeOnDisk(MakeFile(_Root + @"\3.txt", new string('x', 3969))));
			// A sparse file of 3 GB.
			Directory.CreateDirectory(Path.Combine(_Root, "big"));
			using (FileStream big = File.Create(Path.Combine(_Root, "big/big.bin")))
				big.SetLength(3L << 30);
			// 3 << 30 is 3221225472, already a multiple of 4096, so the 128 bytes push it one
			// block higher; the size comes from the file length, not from the blocks the sparse
			// file really uses.
			Assert.AreEqual((3L << 30) + 4096, FileUtils.GetFolderSize(_Root + @"\big"));
		}

		[Test]
		public void AlignFileStreamPadsToTheBoundary()
		{
			MemoryStream stream = new MemoryStream();
			stream.Write(new byte[10], 0, 10);
			// 10 bytes padded up to the next multiple of 8 gives 16, and the stream really grows
			// to that length.
			Assert.AreEqual(16, FileUtils.AlignFileStream(stream, 8));
			Assert.AreEqual(16, stream.Length);
			// The stream already sits on a 16 boundary, so nothing is added.
			Assert.AreEqual(16, FileUtils.AlignFileStream(stream, 16));
			// 6 and 2 are refused, each with a different exception type.
			Assert.Throws<ArgumentException>(delegate { FileUtils.AlignFileStream(stream, 6); });
			Assert.Throws<ArgumentOutOfRangeException>(delegate { FileUtils.AlignFileStream(stream, 2); });
		}

		[Test]
		public void DriveSpaceOfTheRootDisk()
		{
			Assert.Contains("/", FileUtils.GetLocalHardDisks('z'));
			long total = FileUtils.GetDriveTotalSpace("/");
			Assert.Greater(total, 0);
			// Used and free space must add up to exactly the total.
			Assert.AreEqual(total, FileUtils.GetDriveUsedSpace("/") + FileUtils.GetDriveFreeSpace("/"));
		}
	}
}
