/*
 * One entry of the server's list; ProjectList.Reload overwrites versionState from local copies.
 */
using System;

[Serializable]
public class ProjectListData
{
    public string projectSrc;
    public long projectSize;
    public VersionState versionState;
    public ProjectData projectData;
}
