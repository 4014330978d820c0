/// <summary>
/// Three download states; BeforeDownload is 0 and therefore the default.
/// </summary>
public enum DownloadState
{
    BeforeDownload,
    Started,
    Finished
}
