namespace nFileIO
{
    /// <summary>
    /// Results of the raw flash disks (0 = done) and of the backup volume operations.
    /// </summary>
    public static class DriveErrorCode
    {
        public const int NO_ERR = 0;
        public const int OP_ERROR = -1;
    }
}
