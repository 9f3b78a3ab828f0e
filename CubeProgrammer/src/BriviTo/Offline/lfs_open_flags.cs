using System;

namespace CubeProgrammer.BriviTo.Offline
{
    /// <summary>
    /// The access mode in the low bits combines with CREAT, EXCL, TRUNC and APPEND by bitwise OR.
    /// </summary>
    [Flags]
    enum lfs_open_flags : Int32
    {
        LFS_O_RDONLY = 1,         // Open a file as read only.
        LFS_O_WRONLY = 2,         // Open a file as write only.
        /// <summary>
        /// Equals 3, so a bitwise test for either access bit also matches RDWR.
        /// </summary>
        LFS_O_RDWR   = LFS_O_WRONLY | LFS_O_RDONLY,         // Open a file as read and write.
        LFS_O_CREAT  = 0x0100,    // Create a file if it does not exist.
        LFS_O_EXCL   = 0x0200,    // Fail if a file already exists.
        LFS_O_TRUNC  = 0x0400,    // Truncate the existing file to zero size.
        LFS_O_APPEND = 0x0800,    // Move to end of file on every write.
    }
}
