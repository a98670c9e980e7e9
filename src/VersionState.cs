// The first member is the default, which the grid reads as "not on this device".
public enum VersionState
{
    NotDownloaded,
    UpToDate,
    BehindRemote
}
