/*
 * The project fields kept as JSON on this device, whose projectVersion ProjectList.Reload
 * compares.
 */
using System;

[Serializable]
public class ProjectData
{
    public string projectName;
    public string projectOwner;
    public string projectThumbnailSrc;
    public int projectVersion;
}
