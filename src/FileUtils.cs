using System;
using System.Collections;
using System.IO;
using System.Security;
using System.Text;
using System.IO.Compression;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using SelnoVan;

namespace SelnoVan
{
	/// <summary>
	/// Static functions for working with files.
	/// </summary>
	public class FileUtils
	{
		private static long _FNCounter = 0;
		private static string _InvalidSubDirChars;
		private static Hashtable _InvalidFileNames;

		static FileUtils()
		{
			_InvalidSubDirChars = new string( Path.GetInvalidFileNameChars() ) + new string( Path.GetInvalidPathChars() );
			_InvalidSubDirChars += @"\/""'=#$%&*+,:;<>=?|~";

			_InvalidFileNames = CollectionsUtil.CreateCaseInsensitiveHashtable();
			_InvalidFileNames[ "CON" ] = "";
			_InvalidFileNames[ "AUX" ] = "";
			_InvalidFileNames[ "COM1" ] = "";
			_InvalidFileNames[ "COM2" ] = "";
			_InvalidFileNames[ "COM3" ] = "";
			_InvalidFileNames[ "COM4" ] = "";
			_InvalidFileNames[ "LPT1" ] = "";
			_InvalidFileNames[ "LPT2" ] = "";
			_InvalidFileNames[ "LPT3" ] = "";
			_InvalidFileNames[ "PRN" ] = "";
			_InvalidFileNames[ "NUL" ] = "";
		}


		/// <summary>Replace all invalid characters in given string with safe characters.</summary>
		public static string MakeFileNameSafe( string str )
		{
			// Null or empty input maps to one fixed name, so every empty input gives back the same
			// file name.
			if ( str == null || str.Length == 0 )
				return "e-m-p-t-y";

			StringBuilder sb = new StringBuilder( str.Length );
			foreach ( char c in str )
			{
				// Any character that is not a letter, digit, '_' or '-' is written as its hex code
				// between dashes, so a space becomes "-20-" and a '.' becomes "-2e-".
				if ( char.IsLetterOrDigit( c ) || c == '_' || c == '-' )
					sb.Append( c );
				else
				{
					int i = ( int)c;
					sb.AppendFormat( "-{0}-", i.ToString( "x" ) );
				}
			}

			string filename = sb.ToString();
			// Reserved device names like "CON" or "nul" get a dash after every lowered character,
			// so "CON" becomes "c-o-n-", which no longer matches the table.
			if ( _InvalidFileNames.Contains( filename ) )
			{
				sb = new StringBuilder();
				foreach ( char c in filename )
				{
					char lc = Char.ToLower( c );
					sb.Append( lc );
					sb.Append( '-' );
				}

				filename = sb.ToString();
			}

			// The result is cut to 240 characters, so two long inputs that share their first 240
			// characters map to the same name.
			if ( filename.Length > 240 )
				filename = filename.Substring( 0, 240 );

			return filename;
		}


		/// <summary>Return true if given string is non-null and a safe file name to use.</summary>
		public static bool IsSafeFileName( string fileName )
		{
			if ( fileName == null || fileName.Length == 0 )
				return false;

			if ( _InvalidFileNames.Contains( fileName ) )
				return false;

			foreach ( char c in fileName )
			{
				if ( char.IsLetterOrDigit( c ) )
					continue;
				switch ( c )
				{
					case '-':
					case '.':
					case '_':
						{
							continue;
						}
					default:
						{
							return false;
						}
				}
			}

			// Dots are allowed one at a time, but ".." is refused even when the other characters
			// pass.
			if ( fileName.IndexOf( ".." ) >= 0 )
				return false;

			return true;
		}


		/// <summary>
		/// Return true if given string is non-null and a safe path name to use.
		/// </summary>
		public static bool IsSafePathName( string fullpath )
		{
			if ( fullpath == null || fullpath.Length == 0 )
				return false;

			//  make sure file portion of path is a safe file name
			string fileName = Path.GetFileName( fullpath );
			if ( !IsSafeFileName( fileName ) )
				return false;

			//  make sure the dir is safe, too

			string dir = fullpath.Substring( 0, fullpath.Length - fileName.Length );

			foreach ( char c in dir )
			{
				if ( char.IsLetterOrDigit( c ) )
					continue;
				switch ( c )
				{
					case '-':
					case '\\':
					case '_':
						{
							continue;
						}
					default:
						{
							return false;
						}
				}
			}

			return true;
		}


		/// <summary>
		/// Return true only if the given string is safe for using as a path segment.
		/// </summary>
		public static bool IsSafePathSegment( string pathSegment )
		{
			if ( pathSegment == null || pathSegment.Length == 0 )
				return false;

			foreach ( char c in pathSegment )
			{
				if ( char.IsLetterOrDigit( c ) )
					continue;

				switch ( c )
				{
					case '-':
					case '_':
						{
							continue;
						}
					default:
						{
							return false;
						}
				}
			}

			return true;
		}


		/// <summary>Align the file stream to start on a byte boundary.</summary>
		/// <param name="stream">The file stream to align.</param>
		/// <param name="byteAlign">Number of bytes to align on (must be between 4 and 8192).</param>
		public static int AlignFileStream( Stream stream, int byteAlign )
		{
			if ( byteAlign < 4 || byteAlign > 8192 )
				throw new ArgumentOutOfRangeException( "byteAlign", byteAlign,
					"Byte alignment must be between 4 and 8192." );

			if ( byteAlign % 4 != 0 )
				throw new ArgumentException( "Alignment must be divisible by 4.", "byteAlign" );

			// An empty stream counts as aligned, so the position stays at 0 and nothing is padded.
			if ( stream.Length % byteAlign == 0 )
			{
				stream.Position = stream.Length;
				return ( int)stream.Position;
			}

				// Rounds the length up to the next multiple of byteAlign; for a length of 10 and
				// byteAlign 8 this gives 8 * (1 + 9 / 8) = 16.
				int newStreamLen = byteAlign * ( 1 + ( ( int)stream.Length - 1 ) / byteAlign );
			if ( newStreamLen > stream.Length )
				stream.SetLength( newStreamLen );

			//  move to end
			stream.Position = newStreamLen;

			return ( int)stream.Position;
		}


		/// <summary>
		/// Check to see if the underlying stream is aligned at given byte alignment amount.
		/// </summary>
		public static bool IsPositionAligned( Stream stream, int byteAlign )
		{
			return ( ( stream.Position % byteAlign ) == 0 );
		}


		/// <summary>
		/// Attempt to delete the given file.  Return true if file was deleted.
		/// </summary>
		public static bool DeleteFile( string file )
		{
			// Paths shorter than 10 characters are never deleted and just return false.
			if ( file == null || file.Length < 10 || !File.Exists( file ) )
				return false;

			try
			{
				File.Delete( file );
			}
			catch ( Exception e )
			{
				Debug.WriteLine( e.ToString() );
				return false;
			}

			return true;
		}


		/// <summary>
		/// Returns a string representing current date and time, in a format that is
		/// comparable with .NET DateTime .ToString format, but contains no invalid file
		/// name characters (so can be used for file names without getting path exceptions).
		/// </summary>
		public static string GetDateTimeForFileName( bool includeCounter )
		{
			DateTime d = DateTime.Now;
			if ( includeCounter )
			{
				long fnc = Interlocked.Increment( ref _FNCounter );
				// Only the last three digits of the counter go into the name, so it repeats after
				// 1000 calls; two names built in the same second can then match.
				fnc %= 1000;
				return d.Year + d.Month.ToString( "00" ) + d.Day.ToString( "00" ) + "_" +
					d.Hour.ToString( "00" ) + d.Minute.ToString( "00" ) + d.Second.ToString( "00" ) + "_" + fnc.ToString( "000" );
			}
			else
			{
				return d.Year + d.Month.ToString( "00" ) + d.Day.ToString( "00" ) + "_" +
					d.Hour.ToString( "00" ) + d.Minute.ToString( "00" ) + d.Second.ToString( "00" );
			}
		}



		/// <summary>
		/// Move one file to another path.  Return false and fail if target already
		/// exists.
		/// </summary>
		public static bool MoveFile( string sourcePath, string targetPath )
		{
			try
			{
				File.Move( sourcePath, targetPath );
			}
			catch ( Exception e )
			{
				Debug.WriteLine( e.ToString() );
				return false;
			}

			return true;
		}


		#region Directories creation/deletion

		/// <summary>
		/// Attempt to create the given directory; true if it succeeded or already existed.
		/// </summary>
		public static bool CreateDir( string dir )
		{
			if ( Directory.Exists( dir ) )
				return true;

			while ( dir.EndsWith( @"\" ) )
				dir = dir.Substring( 0, dir.Length - 1 );

			int pos = dir.LastIndexOf( @"\" );
			// A path with no backslash, or one starting with a backslash, has no parent to build
			// up from, so creation fails instead of being tried.
			if ( pos <=  0 )
				return false;

			string parentDir = dir.Substring( 0, pos );
			// Parents are created from the root down by recursion, and a failure at any level
			// stops the whole chain.
			if ( !CreateDir( parentDir ) )
				return false;

			try
			{
				Directory.CreateDirectory( dir );
			}
			catch ( Exception e )
			{
				Debug.WriteLine( e.ToString() );
				return false;
			}

			return true;
		}


		/// <summary>
		/// Attempt to delete the given directory; true if successful.  It is not an error
		/// if the directory did not already exist.
		/// </summary>
		public static bool DeleteDir( string dir )
		{
			if ( !Directory.Exists( dir ) )
				return true;

			try
			{
				Directory.Delete( dir, true );
			}
			catch ( Exception e )
			{
				Debug.WriteLine( e.ToString() );
				return false;
			}

			return true;
		}


		/// <summary>
		/// Given full directory path, return the last path segment.
		/// </summary>
		public static string GetLastDirectoryPath( string dirPath )
		{
			if ( dirPath == null || dirPath.Length == 0 )
				return dirPath;

			string[] parts = dirPath.Split( '\\' );
			if ( parts.Length == 0 )
				return null;

			for ( int i = parts.Length - 1; i >= 0; i-- )
			{
				if ( StringUtils.HasValue( parts[ i ] ) )
					return parts[ i ];
			}

			return null;
		}
		#endregion Directories creation/deletion


		#region Local Drives functions

		[DllImport( "kernel32.dll", EntryPoint = "GetDriveType" )]
		private static extern int GetDriveType( string drive );
		[DllImport( "kernel32.dll", EntryPoint = "GetDiskFreeSpaceExA" )]
		private static extern long GetDiskFreeSpaceEx( string lpDirectoryName,
			out long lpFreeBytesAvailableToCaller, out long lpTotalNumberOfBytes,
			out long lpTotalNumberOfFreeBytes );

		/// <summary>
		/// Scan for local fixed hard disks from A to maxLetter (maxLetter is inclusive).
		/// </summary>
		public static ArrayList GetLocalHardDisks( char maxLetter )
		{
			string[] drives = Directory.GetLogicalDrives();
			ArrayList results = new ArrayList();
			foreach ( string d in drives )
			{
				// Fixed drives are the only ones kept; every other type is skipped.
				if ( GetDriveType( d ) != (int)DriveType.Fixed )
					continue;

				//  make sure drive is in the right range for this app
				char drive = Char.ToLower( d[ 0 ] );
				// The drive letter is lowered before it is compared, so maxLetter must be given in
				// lower case for the range to apply.
				if ( drive > maxLetter )
					continue;

				results.Add( d );
			}

			return results;
		}

		/// <summary>Return the free space on a drive in bytes.</summary>
		public static long GetDriveFreeSpace( string drive )
		{
			long freeToCaller, total, totalFree;
			GetDiskFreeSpaceEx( drive, out freeToCaller, out total, out totalFree );

			// The return value of the call is not checked, so on failure the output values are
			// whatever the call leaves in them.
			return totalFree;
		}


		/// <summary>Return the used space on a drive in bytes.</summary>
		public static long GetDriveUsedSpace( string drive )
		{
			long freeToCaller, total, totalFree;
			GetDiskFreeSpaceEx( drive, out freeToCaller, out total, out totalFree );

			// Used space is total bytes minus total free bytes, and is not limited to the space
			// the caller can use.
			return total - totalFree;
		}

		/// <summary>Return the total space on a drive in bytes.</summary>
		public static long GetDriveTotalSpace( string drive )
		{
			long freeToCaller, total, totalFree;
			GetDiskFreeSpaceEx( drive, out freeToCaller, out total, out totalFree );

			return total;
		}


		#endregion Local Drives functions


		/// <summary>
		/// Get the file extension for the given file, or return null if none.
		/// The return value does not include the dot character.
		/// </summary>
		public static string GetFileExtension( string file )
		{
			if ( file == null || file.Length == 0 )
				return null;

			string fileExt = Path.GetExtension( file );
			if ( fileExt == null || fileExt.Length == 0 )
				return null;

			if ( fileExt[ 0 ] == '.' )
			{
				if ( fileExt.Length == 1 )
					return null;
				fileExt = fileExt.Substring( 1 );
			}

			return fileExt;
		}
		

		/// <summary>
		/// Given full path name of a file, return short file name with no directory and
		/// no extension.
		/// </summary>
		public static string GetFileNameNoExt( string filePath )
		{
			string fileName = Path.GetFileName( filePath );

			int lastDotPos = fileName.LastIndexOf( '.' );
			if ( lastDotPos == -1 )
				return fileName;

			return fileName.Substring( 0, lastDotPos );
		}


		/// <summary>
		/// Return true if given subdirectory name is a system-safe directory name.  This is a
		/// more restricted set than IsSafeFileName.
		/// </summary>
		public static bool IsValidSubDirName( string subDir )
		{
			if ( subDir == null || subDir.Length == 0 )
				return false;

			if ( subDir.Length > 64 )
				return false;

			foreach ( char c in subDir )
			{
				//  allow a-z 0-9 -
				if ( c < '0' && c != '-' )
					return false;
	
				if ( _InvalidSubDirChars.IndexOf( c ) != -1 )
					return false;
			}

			return true;
		}


		/// <summary>
		/// For the given directory, return the total size in bytes used by about files and
		/// directories.
		/// </summary>
		public static long GetFolderSize( DirectoryInfo di )
		{
			long size = 0;
			FileInfo[] files = di.GetFiles();
			foreach ( FileInfo fi in files )
			{
				size += GetFileSizeOnDisk( fi );
			}

			DirectoryInfo[] dirs = di.GetDirectories();
			foreach ( DirectoryInfo dir in dirs )
			{
				size += GetFolderSize( dir );
			}

			return size;
		}


		/// <summary>
		/// Given a folder name, return the total size of all files contained in that folder
		/// plus all its subfolders.
		/// </summary>
		public static long GetFolderSize( string folder )
		{
			if ( !Directory.Exists( folder ) )
				return 0;

			DirectoryInfo di = new DirectoryInfo( folder );
			return GetFolderSize( di );
		}


		/// <summary>
		/// Get the (approximate) size the given file takes on disk, allowing for file
		/// overhead and rounding of file to 4k sectors, 16k streams, etc.  NOTE: For
		/// NTFS, you'd need to recurse down until you hit the free spaces bitmaps file
		/// and estimate the # of sectors from that, which is too much bother for the
		/// level of granulartity needed, so only approximation is used.
		/// </summary>
		public static int GetFileSizeOnDisk( string fileName )
		{
			FileInfo fi = new FileInfo( fileName );
			// Cast to int, so this estimate only holds for files below 2 GB.
			return ( int)GetFileSizeOnDisk( fi );
		}


		/// <summary>
		/// Get the (approximate) size the given file takes on disk, allowing for file
		/// overhead and rounding of file to 4k sectors, 16k streams, etc.  NOTE: For
		/// NTFS, you'd need to recurse down until you hit the free spaces bitmaps file
		/// and estimate the # of sectors from that, which is too much bother for the
		/// level of granulartity needed, so only approximation is used.
		/// </summary>
		public static long GetFileSizeOnDisk( FileInfo fi )
		{
			long len = fi.Length;
			// 128 bytes are added for each file's record, and the total is then rounded to 4096; a
			// 1-byte file counts as 4096.
			len += 128; //  FILE RECORD overhead
			len = ( len + 4095 ) / 4096 * 4096; //  round to block size;

			return len;
		}


		#region Enhanced File functions

		public static bool CopyFileIfNew( string sourceFile, string targetFile )
		{
			try
			{
				FileInfo fiSrc = new FileInfo( sourceFile );
				FileInfo fiTarg = new FileInfo( targetFile );

				// A target that does not exist reports a very early write time, so a missing
				// target is always copied. A failed copy returns false.
				if ( fiSrc.LastWriteTimeUtc > fiTarg.LastWriteTimeUtc )
				{
					return CopyFile( sourceFile, targetFile );
				}

				return true;
			}
			catch
			{
			}

			return false;
		}

		
		public static bool CopyFile( string sourceFile, string targetFile )
		{
			if ( !File.Exists( sourceFile ) )
				return false;

			try
			{
				File.Copy( sourceFile, targetFile, true );
			}
			catch ( Exception e )
			{
				Debug.WriteLine( e.ToString() );
				return false;
			}

			return true;
		}


		public static bool CopyDir( string source, string target )
		{
			if ( !Directory.Exists( source ) )
				return true; //  OK if directory not found

			if ( !source.EndsWith( @"\" ) )
				source = source + @"\";
			if ( !target.EndsWith( @"\" ) )
				target = target + @"\";

			if ( !CreateDir( target ) )
			{
				Log.Warning( "Failed to create directory to copy", target );
				return false;
			}

			string[] dirs = Directory.GetDirectories( source );
			if ( dirs != null && dirs.Length > 0 )
			{
				foreach ( string dir in dirs )
				{
					// The part after the source prefix names the same entry under the target; this
					// works only because both paths were given a trailing backslash first.
					string dirSuffix = dir.Substring( source.Length );
					if ( !CopyDir( source + dirSuffix, target + dirSuffix ) )
						return false;
				}
			}

			string[] files = Directory.GetFiles( source );
			if ( files != null && files.Length > 0 )
			{
				foreach ( string file in files )
				{
					string fileSuffix = file.Substring( source.Length );

					if ( !CopyFile( source + fileSuffix, target + fileSuffix ) )
					{
						Log.Warning( "Failed to copy files.",
							source + fileSuffix, target + fileSuffix );
						return false;
					}
				}
			}

			return true;
		}


		/// <summary>
		/// Make the target directory exactly like the source directory: copy new files, overwrite
		/// files, delete old files, etc.  Checks timestamps to skip files if nothing
		/// needs to change in target dir.
		/// </summary>
		/// <param name="sourceDir">Source directory to copy from</param>
		/// <param name="targetDir">Target directory to copy to</param>
		public static bool SyncDirectories( string sourceDir, string targetDir )
		{
			DirectoryInfo diSrc = new DirectoryInfo( sourceDir );

			//  if source dir doesn't exist, then nothing to do (this is the normal
			//  path, when an app create one of it's own dirs, the can let it just not
			//  exist as a default initial configuration)
			if ( !diSrc.Exists )
				return true;

			//  create target dir if not already existing
			if ( !CreateDir( targetDir ) )
				return false;

			DirectoryInfo diTarg = new DirectoryInfo( targetDir );

			FileInfo[] srcFiles = diSrc.GetFiles();
			FileInfo[] targFiles = diTarg.GetFiles();

			ArrayList filesToCopy = new ArrayList();
			ArrayList filesToDelete = new ArrayList();

			//	create list of new or changed files that need to be copied
			foreach ( FileInfo fiSrc in srcFiles )
			{
				//  determine if fiSrc file already exists as the same version in targFiles
				bool alreadyExists = false;
				foreach ( FileInfo fiTarg in targFiles )
				{
					// Source and target files are matched by name, and a file is copied when no
					// target with that name is at least as new.
					if ( StringUtils.Compare( fiSrc.Name, fiTarg.Name ) )
					{
						//  if source is not newer than target, then no copy needed
						if ( fiSrc.LastWriteTimeUtc <= fiTarg.LastWriteTimeUtc )
						{
							alreadyExists = true;
							break;
						}
					}
				}

				if ( !alreadyExists )
					filesToCopy.Add( fiSrc );
			}

			//  create list of files to be deleted
			foreach ( FileInfo fiTarg in targFiles )
			{
				bool deleteMe = true;
				foreach ( FileInfo fiSrc in srcFiles )
				{
					if ( StringUtils.Compare( fiSrc.Name, fiTarg.Name ) )
					{
						//  target already has source file
						deleteMe = false;
						break;
					}
				}

				if ( deleteMe )
					filesToDelete.Add( fiTarg );
			}


			// Deletes run before copies, and a failed delete is only logged, so the sync can still
			// return true with stale files left behind.
			foreach ( FileInfo fiDel in filesToDelete )
			{
				try
				{
					fiDel.Delete();
				}
				catch ( Exception e )
				{
					Debug.WriteLine( e.ToString() );
				}
			}

			bool result = true;

			// The full target path is used, so that names joined below point to the folder that
			// CreateDir made.
			targetDir = diTarg.FullName;
			if ( !targetDir.EndsWith( @"\" ) )
				targetDir = targetDir + @"\";

			foreach ( FileInfo fiCpy in filesToCopy )
			{
				string newFile = targetDir + fiCpy.Name;
				try
				{
					fiCpy.CopyTo( newFile, true );
				}
				catch ( Exception e )
				{
					Debug.WriteLine( e.ToString() );
					result = false;
				}
			}

			//  now delete all target subdirs that aren't in source dir
			DirectoryInfo[] dirsSrc = diSrc.GetDirectories();
			DirectoryInfo[] dirsTarg = diTarg.GetDirectories();

			foreach ( DirectoryInfo diTargCur in dirsTarg )
			{
				bool present = false;
				foreach ( DirectoryInfo diSrcCur in dirsSrc )
				{
					if ( StringUtils.Compare( diSrcCur.Name, diTargCur.Name ) )
					{
						present = true;
						break;
					}
				}

				if ( !present )
				{
					try
					{
						//  delete target directory (and all children)
						diTargCur.Delete( true );
					}
					catch ( Exception e )
					{
						Debug.WriteLine( e.ToString() );
					}
				}
			}

			//  now sync subdirs
			foreach ( DirectoryInfo diSrcCur in dirsSrc )
			{
				// Subfolders are synced even when an earlier one fails, and the result is true
				// only if all of them succeed.
				result &=
					SyncDirectories( diSrcCur.FullName, targetDir + diSrcCur.Name );
			}

			return result;
		}


		/// <summary>
		/// Read all bytes of the given file if successful, else return null if it couldn't be read.
		/// </summary>
		public static byte[] ReadAllBytes( string file )
		{
			FileStream fs = null;
			try
			{
				FileInfo fi = new FileInfo( file );
				fs = new FileStream( file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite,
					8192, FileOptions.SequentialScan );
				
				byte[] data = new byte[ fi.Length ];
				// The buffer's size comes from the length read before the file was opened; Read is
				// repeated until it is full or the file ends, and a file that shrank is cut short.
				int len = 0, read;
				while ( len < data.Length && ( read = fs.Read( data, len, data.Length - len ) ) > 0 )
					len += read;
				if ( len < data.Length )
					Array.Resize( ref data, len );
				
				return data;
			}
			catch ( Exception e )
			{
				Debug.WriteLine( e.ToString() );
				return null;
			}
			finally
			{
				if ( fs != null )
					fs.Close();
			}
		}


		/// <summary>
		/// Return true if we were able to copy and compress the given file into a file of the same file name
		/// ending in ".gzip" and in the given target dir.  Also copies all datetime stamps and returns original
		/// file unmodified.
		/// </summary>
		public static bool CopyCompress( string sourceFile, string targetDir )
		{
			string targetFile = targetDir;
			if ( !targetFile.EndsWith( "\\" ) )
				targetFile += "\\";

			targetFile = targetFile + Path.GetFileName( sourceFile ) + ".gzip";

			Debug.WriteLine( "Copy compress [" + sourceFile + "] into [" + targetFile + "]" );

			byte[] data = ReadAllBytes( sourceFile );
			if ( data == null )
				return false;

			//  use temp file to avoid loss of integrity..
			string tmpFile = Path.GetTempFileName();

			FileStream fs = null;
			GZipStream gzs = null;
			bool compressed = false;
			try
			{
				fs = new FileStream( tmpFile, FileMode.Create, FileAccess.Write );
				// leaveOpen is true, so the gzip stream must be closed first to write its trailer,
				// and only then is the file stream closed.
				gzs = new GZipStream( fs, CompressionMode.Compress, true );
				gzs.Write( data, 0, data.Length );
				gzs.Flush();
				fs.Flush();
				compressed = true;
			}
			catch ( Exception e )
			{
				Debug.WriteLine( e.ToString() );
				return false;
			}
			finally
			{
				if ( gzs != null )
					gzs.Close();
				if ( fs != null )
					fs.Close();
				// A failed compression leaves no temp file behind.
				if ( !compressed )
					DeleteFile( tmpFile );
			}

			try
			{
				// Timestamps are set on the temp file before it is copied, since the later copy
				// keeps the last write time.
				CopyTimestamps( sourceFile, tmpFile );
				if ( !CopyFile( tmpFile, targetFile ) )
				{
					Debug.WriteLine( "Failed to copy [" + tmpFile + "] to [" + targetFile + "]" );
					return false;
				}

				Debug.WriteLine( "Copy done [" + sourceFile + "]" );
			}
			finally
			{
				DeleteFile( tmpFile );
			}

			return true;
		}


		/// <summary>
		/// Copy all timestamps from one file to another.  If source file does not exist, return false.
		/// </summary>
		public static bool CopyTimestamps( string sourceFile, string targetFile )
		{
			FileInfo fiSource = new FileInfo( sourceFile );
			FileInfo fiTarget = new FileInfo( targetFile );

			if ( !fiSource.Exists || !fiTarget.Exists )
				return false;

			fiTarget.CreationTime = fiSource.CreationTime;
			fiTarget.CreationTimeUtc = fiSource.CreationTimeUtc;
			fiTarget.LastAccessTime = fiSource.LastAccessTime;
			fiTarget.LastAccessTimeUtc = fiSource.LastAccessTimeUtc;
			fiTarget.LastWriteTime = fiSource.LastWriteTime;
			fiTarget.LastWriteTimeUtc = fiSource.LastWriteTimeUtc;

			return true;
		}


		/// <summary>
		/// Decompress all files in the folder with extension .gzip, outputting plain files with
		/// same name less .gzip extension.
		/// </summary>
		public static bool DecompressFolder( string folder, bool deleteOriginal )
		{
			if ( !Directory.Exists( folder ) )
				return true;

			string[] files = Directory.GetFiles( folder, "*.gzip" );
			if ( files == null || files.Length == 0 )
				return true;

			bool allSuccessful = true;

			foreach ( string file in files )
			{
				if ( !Decompress( file, deleteOriginal ) )
				{
					allSuccessful = false;
				}
			}

			return allSuccessful;
		}


		/// <summary>
		/// Decompress the .gzip file into a plain file of same name less .gzip extension.
		/// </summary>
		public static bool Decompress( string file, bool deleteOriginal )
		{
			if ( !StringUtils.EndsWith( file, ".gzip" ) )
				throw new Exception( "Invalid file extension for decompression." );

			// Cuts off the five characters of ".gzip" to get the output name.
			string decompressedFile = file.Substring( 0, file.Length - 5 );

			FileStream fs = null;
			FileStream tgtFs = null;
			GZipStream gzs = null;
			try
			{
				fs = new FileStream( file, FileMode.Open, FileAccess.Read );
				gzs = new GZipStream( fs, CompressionMode.Decompress, true );
				tgtFs = new FileStream( decompressedFile, FileMode.Create, FileAccess.Write, FileShare.Read );

				byte[] data = new byte[4096];
				while ( true )
				{
					int count = gzs.Read( data, 0, data.Length );
					if ( count == 0 )
						break;
					tgtFs.Write( data, 0, count );
				}

				tgtFs.Flush();
			}
			catch ( Exception e )
			{
				Debug.WriteLine( e.ToString() );
				return false;
			}
			finally
			{
				if ( gzs != null )
					gzs.Close();
				if ( fs != null )
					fs.Close();
				if ( tgtFs != null )
					tgtFs.Close();
			}

			// Timestamps are copied only after all three streams are closed, so the closing writes
			// do not change them.
			CopyTimestamps( file, decompressedFile );
			if ( deleteOriginal )
			{
				if ( !DeleteFile( file ) )
					Log.Warning( "Failed to delete file", file );
			}

			return true;
		}


		#endregion Enhanced File Functions


		/// <summary>
		/// Copy all files from source folder into target folder and all subfolders,
		/// copying only files that are new or changed.
		/// </summary>
		public static bool CopyNewFiles( string sourceDir, string targetDir,
			ref bool stopFlag, DateTime minLastWriteDateUtc, bool compressIt )
		{
			DirectoryInfo diSrc = new DirectoryInfo( sourceDir );

			if ( !CreateDir( targetDir ) )
				return false;

			if ( !targetDir.EndsWith( "\\" ) )
				targetDir += "\\";


			Debug.WriteLine( "Start CopyNewFiles from [" + sourceDir + "] into [" + targetDir + "]" );

			DirectoryInfo diTarg = new DirectoryInfo( targetDir );


			FileInfo[] srcFiles = diSrc.GetFiles();

			ArrayList filesToCopy = new ArrayList();

			//	create list of new or changed files that need to be copied
			foreach ( FileInfo fiSrc in srcFiles )
			{
				//  determine if fiSrc file already exists as the same version in targFiles
				bool alreadyExists = false;

				// Files written before minLastWriteDateUtc are skipped, even when the target does
				// not have them.
				if ( fiSrc.LastWriteTimeUtc < minLastWriteDateUtc )
					continue;

				// The target is checked under the plain name, even when compressIt writes the file
				// as ".gzip", so compressed files are found as missing every time.
				FileInfo fiTarg = new FileInfo( targetDir + fiSrc.Name );
				if ( fiTarg != null && fiTarg.Exists )
				{
					//  if source is not newer than target, then no copy needed
					if ( fiSrc.LastWriteTimeUtc <= fiTarg.LastWriteTimeUtc )
					{
						alreadyExists = true;
					}
				}

				if ( !alreadyExists )
					filesToCopy.Add( fiSrc );

				// stopFlag is a ref, so a stop set by another thread is seen between files and
				// folders, and the method returns false part way through.
				if ( stopFlag )
					return false;
			}

			bool result = true;

			targetDir = diTarg.FullName;
			if ( !targetDir.EndsWith( @"\" ) )
				targetDir = targetDir + @"\";

			foreach ( FileInfo fiCpy in filesToCopy )
			{
				if ( stopFlag )
					return false;

				if ( compressIt )
				{
					result &= CopyCompress( fiCpy.FullName, targetDir );
				}
				else
				{
					string newFile = targetDir + fiCpy.Name;
					try
					{
						fiCpy.CopyTo( newFile, true );
					}
					catch ( Exception e )
					{
						Debug.WriteLine( e.ToString() );
						result = false;
					}
				}
			}

			Debug.WriteLine( "Copied " + filesToCopy.Count + " files to " + targetDir );

			DirectoryInfo[] dirsSrc = diSrc.GetDirectories();

			//  now sync subdirs
			foreach ( DirectoryInfo diSrcCur in dirsSrc )
			{
				if ( stopFlag )
					return false;

				result &=
					CopyNewFiles( diSrcCur.FullName, targetDir + diSrcCur.Name, ref stopFlag,
						minLastWriteDateUtc, compressIt );
			}

			return result;
		}
	}
}
