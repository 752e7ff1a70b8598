/*
 * Stand-in for Windows' kernel32.dll, for Mono elsewhere than Windows: only the two drive calls
 * that src/FileUtils.cs imports, answered from statvfs. SelnoVan.exe.config maps kernel32.dll
 * to the libkernel32.so built from this file.
 */
#include <sys/statvfs.h>

/* 3 (DRIVE_FIXED) for a mounted file system that has blocks, 0 (DRIVE_UNKNOWN) for one without,
   1 (DRIVE_NO_ROOT_DIR) where nothing can be read. */
int GetDriveType(const char *drive)
{
	struct statvfs st;
	if (statvfs(drive, &st) != 0)
		return 1;
	return st.f_blocks > 0 ? 3 : 0;
}

/* Non-zero on success, 0 on failure. */
long long GetDiskFreeSpaceExA(const char *directory, long long *freeBytesAvailableToCaller,
	long long *totalNumberOfBytes, long long *totalNumberOfFreeBytes)
{
	struct statvfs st;
	if (statvfs(directory, &st) != 0)
		return 0;
	*freeBytesAvailableToCaller = (long long)st.f_bavail * st.f_frsize;
	*totalNumberOfBytes = (long long)st.f_blocks * st.f_frsize;
	*totalNumberOfFreeBytes = (long long)st.f_bfree * st.f_frsize;
	return 1;
}
