namespace nWbSUSy
{
  /// <summary>
  /// Event codes of the update program.
  /// </summary>
  public enum ErrCode
  {
    SYSUPD_DOWNLOAD_FAILED = evt.PORTAL_Download_failed_1
  }
}
