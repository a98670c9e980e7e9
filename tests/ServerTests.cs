/*
 * Runs the menu against the project server started in-process. It checks where the server's sample
 * projects appear and how card thumbnails are chosen between the server, the local pool and a
 * plain title. The thumbnail test serves a data folder of JSON project files and a PNG, and uses
 * the image's size to tell which copy is shown. The last test needs no scene: it checks the
 * version state that a list reload derives from local copies.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using SaveSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ServerTests : SceneTests
{
    /// <summary>
    /// Returns the texture behind a card's thumbnail sprite, so that its pixel size can be
    /// compared.
    /// </summary>
    static Texture2D Thumbnail(string path) => MenuScene.Find(path).GetComponent<Image>().sprite.texture;

    [Fact]
    public void AfterTheStartTheGridShowsTheServersSampleProjectsInTheirSections()
    {
        MenuScene.Build(StartServer(), "anna");
        WaitFor(() => Has("Project_kapelle"));
        Assert.True(Has("Section_Geteilte Projekte/Project_kapelle") && Has("Section_Geteilte Projekte/Project_werkhalle"));
        Assert.True(Has("Section_Eigene Projekte/Project_alpenhaus") && Has("Section_Eigene Projekte/Project_buero"));
    }

    [Fact]
    public void ThumbnailsComeFromTheServerThenFromThePoolAndTheTitleStaysWhereThereIsNone()
    {
        string data = Directory.CreateTempSubdirectory().FullName;
        // a names a thumbnail the server has, b names none, and c names a file the server lacks.
        foreach (var (src, thumbnail) in new[] { ("a", "ta"), ("b", ""), ("c", "unknown") })
            File.WriteAllText(Path.Combine(data, src + ".json"), JsonConvert.SerializeObject(new ProjectData { projectName = src, projectThumbnailSrc = thumbnail }));
        // A 4 by 3 image, so its width and height show which copy reached the card.
        File.WriteAllBytes(Path.Combine(data, "ta.png"), new Texture2D(4, 3).EncodeToPNG());
        string url = StartServer("--data", data);

        MenuScene.Build(url, "anna");
        // Once the thumbnail is in the pool, 200 ms more give the card time to show it.
        WaitFor(() => AssetLoader.GetImageFileFromSrc("ta") != null);
        MenuScene.Wait(200);
        Assert.Equal(4, Thumbnail("Project_a/Thumbnail").width);
        // A card that shows a thumbnail loses its title; b and c have no image, so they keep
        // theirs.
        Assert.False(Has("Project_a/Title"));
        Assert.True(Has("Project_b/Title") && Has("Project_c/Title"));

        // A new grid reads the pool, so the server's copy is no longer asked for.
        File.Delete(Path.Combine(data, "ta.png"));
        MenuScene.Build(url, "anna");
        WaitFor(() => Has("Project_a"));
        // ta.png is gone from the server, so a height of 3 can only come from the pooled copy.
        Assert.Equal(3, Thumbnail("Project_a/Thumbnail").height);
    }

    [Fact]
    public void ReloadSetsEachStateFromTheLocalCopy()
    {
        ProjectLoader.SaveProject("older", new ProjectData { projectVersion = 1 });
        ProjectLoader.SaveProject("same", new ProjectData { projectVersion = 2 });
        var list = new List<ProjectListData> { Project("none", "", "", 2), Project("older", "", "", 2), Project("same", "", "", 2) };
        ProjectList.Reload(list);
        // none has no local copy, older has version 1 against the remote 2, and same matches 2.
        Assert.Equal(new[] { VersionState.NotDownloaded, VersionState.BehindRemote, VersionState.UpToDate }, list.Select(p => p.versionState));
    }
}
