namespace CubeProgrammer.BriviTo
{
    /// <summary>
    /// Byte-backed, so each value fits one command byte. Chip erase uses 0xFF, apart from the
    /// granularity codes 1 to 4.
    /// </summary>
    enum EraseType : byte
    {
        CHIP_ERASE = 0xFF,
        PAGE_ERASE = 1,
        SECTOR_ERASE = 2,
        BLOCK_ERASE_32 = 3,
        BLOCK_ERASE_64 = 4,
    };

    /// <summary>
    /// One-byte command codes; the first four values are consecutive from 0x8D.
    /// </summary>
    enum LinkCommand : byte
    {
        CMD_ERASE = 0x8D,
        CMD_PROGRAMM = 0x8E,
        CMD_READ = 0x8F,
        CMD_COMMON = 0x90,
        CMD_VERIFY = 0x91
    }

    /// <summary>
    /// Besides 0, the values 17 and 18 also mean success.
    /// </summary>
    enum LinkError
    {
        ERROR_SUCCESS = 0,                     // all good
        ERROR_FAILURE = 1,                     // function failed
        ERROR_INTERNAL = 2,                    // internal error
        ERROR_ERROR_DURING_TRANSFER = 3,       // failed during a transfer
        ERROR_TRANSFER_TIMEOUT = 4,            // timed out while waiting for a transfer to complete
        ERROR_FILE_BOUNDS = 5,                 // programming or verifying out of bounds
        ERROR_OOO_SECTOR = 6,                  // data in intel hex is out of order
        ERROR_RESET = 7,                       // can't reset the device using dap and/or software
        ERROR_ALGO_DL = 8,                     // current algo is too large to download or there is another issue downloading algo
        ERROR_ALGO_DATA_SEQ = 9,               // sanity test on sequence of data received failed
        ERROR_INIT = 10,                       // failed to initialize
        ERROR_SECURITY_BITS = 11,              // security bits set and blocking operation
        ERROR_UNLOCK = 12,                     // failed to unlock device for programming
        ERROR_ERASE_SECTOR = 13,               // failed to erase sector
        ERROR_ERASE_ALL = 14,                  // failed to erase all sectors
        ERROR_WRITE = 15,                      // failed to write (denotes a basic error writing, eg. error prog'ing nvmc reg)
        ERROR_UNINIT = 16,                     // failed to successfully uninit
        ERROR_SUCCESS_DONE = 17,               // success and done, receiving this response is a success and means there are no more commands to process
        ERROR_SUCCESS_DONE_OR_CONTINUE = 18,   // identical to DONE_OK except relayed for prog_page - so doesn't show up in error strings
        ERROR_HEX_CKSUM = 19,                  // a checksum error was detected in a hex frame
        ERROR_HEX_PARSER = 20,                 // intel hex program general error
        ERROR_HEX_PROGRAM = 21,                // errors occured during program operation (but specific error can't be determined)
        ERROR_HEX_INVALID_ADDRESS = 22,        // tried to program a flash address that is disallowed due to security
        ERROR_HEX_INVALID_APP_OFFSET = 23,     // did not find a valid app start signature found in ram from hex file
        ERROR_FD_BL_UPDT_ADDR_WRONG = 24,      // flash descriptor file missing address for bootloader update
        ERROR_FD_INTF_UPDT_ADDR_WRONG = 25,    // flash descriptor file missing address for interface update
        ERROR_FD_UNSUPPORTED_UPDATE = 26,      // flash descriptor file wants something that isn't supported (one of the above)
        ERROR_IAP_INIT = 27,
        ERROR_IAP_UNINIT = 28,
        ERROR_IAP_WRITE = 29,
        ERROR_IAP_ERASE_SECTOR = 30,
        ERROR_IAP_ERASE_ALL = 31,
        ERROR_IAP_OUT_OF_BOUNDS = 32,
        ERROR_IAP_UPDT_NOT_SUPPORTED = 33,
        ERROR_IAP_UPDT_INCOMPLETE = 34,
        ERROR_IAP_NO_INTERCEPT = 35,
        ERROR_BL_UPDT_BAD_CRC = 36,
        ERROR_MEM_WRITE = 37,
        ERROR_MEM_READ = 38,
        ERROR_MEM_CMP = 39,
        /// <summary>
        /// A count of the sequential codes, not an error code.
        /// </summary>
        ERROR_COUNT = 40,         // this isn't an error - just the current # of errors
        /// <summary>
        /// Outside the sequential range, so any range check on the codes must treat it separately.
        /// </summary>
        ERROR_ACK = 0x79          // an actual response back
    };

    /// <summary>
    /// Byte-backed sub-command codes 0 to 5.
    /// </summary>
    enum LinkSubCommand : byte
    {
        VendorCommand_Reset = 0x00,
        VendorCommand_Init = 0x01,
        VendorCommand_Uninit = 0x02,
        VendorCommand_HardwardTest = 0x03,
        VendorCommand_WriteFlashAlgo = 0x04,
        VendorCommand_VCC = 0x05
    }
}
