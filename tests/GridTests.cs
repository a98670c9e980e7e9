/*
 * SceneTests underlies every scene test. It points the data path at a new temporary folder, clears
 * PlayerPrefs, and on disposal empties the scene and stops any server the test started. Its
 * helpers find objects by path, poll with a time limit, build list entries, and fill the client's
 * list directly so that no server is needed. GridTests uses them to check the sections, the sort
 * order, dimming, overlays, hover colours and cell sizes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The stand-in's scene and PlayerPrefs are global.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test has its own data folder and PlayerPrefs, and a server stand-in of its own where it starts one.
public abstract class SceneTests : IDisposable
{
    private WebApplication _server;

    protected SceneTests()
    {
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Directory.CreateTempSubdirectory().FullName);
        PlayerPrefs.DeleteAll();
    }

    public void Dispose()
    {
        // Emptying the global scene keeps this test's objects out of the next test's Build.
        PlayerLoop.Clear();
        _server?.StopAsync().Wait();
    }

    protected string StartServer(params string[] args)
    {
        // Port 0 lets the system pick a free port, and the address actually bound is read back
        // from Urls once the server has started; extra arguments such as "--data" are appended.
        _server = ProjectServer.Server.Create(new[] { "--urls", "http://127.0.0.1:0" }.Concat(args).ToArray());
        _server.StartAsync().Wait();
        return _server.Urls.First();
    }

    protected static bool Has(string path)
    {
        // A missing path surfaces as ArgumentException and becomes false; any other exception
        // still fails the test.
        try { MenuScene.Find(path); return true; }
        catch (ArgumentException) { return false; }
    }

    protected static void WaitFor(Func<bool> condition)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            // The test fails after 10 seconds; between checks the scene waits 20 ms, so replies
            // and frames can move on.
            Assert.True(watch.ElapsedMilliseconds < 10000, "timed out");
            MenuScene.Wait(20);
        }
    }

    /// <summary>
    /// Each entry declares 1000 bytes, and its default version of 1 equals the version the tests
    /// save locally, which makes such a copy up to date.
    /// </summary>
    protected static ProjectListData Project(string src, string name, string owner, int version = 1) => new ProjectListData
    {
        projectSrc = src,
        projectSize = 1000,
        projectData = new ProjectData { projectName = name, projectOwner = owner, projectVersion = version }
    };

    // The scene as the start builds it, with the client's list filled as a reply from the server fills it.
    protected static ProjectGrid ShowList(params ProjectListData[] projects)
    {
        // No server is started at this address; the list is filled directly by the lines below.
        var grid = MenuScene.Build("http://127.0.0.1:9", "anna");
        var client = UnityEngine.Object.FindAnyObjectByType<ProjectManager>().webSocketClient;
        client.projectListDatas = projects.ToList();
        client.projectListFullyLoaded = true;
        // Reload sets each entry's version state from its local copy, and the loading panel stays
        // up until the three frames let the grid build.
        ProjectList.Reload(client.projectListDatas);
        Assert.True(grid.LoadingPanel.activeSelf);
        MenuScene.Frames(3);
        return grid;
    }

    protected static float Alpha(string path) => MenuScene.Find(path).GetComponent<CanvasGroup>().alpha;
}

public class GridTests : SceneTests
{
    [Fact]
    public void GridShowsSharedThenOwnProjectsSortedByNameAndDimsThoseNotDownloaded()
    {
        SaveSystem.ProjectLoader.SaveProject("own1", new ProjectData { projectVersion = 1 });
        int refreshed = 0;
        Action count = () => refreshed++;
        ProjectGrid.OnProjectGridRefreshed += count;
        var grid = ShowList(Project("own1", "Zebra", "anna"), Project("own2", "apple", "anna"), Project("shared1", "mango", "ben"), Project("shared2", "Kiwi", "ben"));
        ProjectGrid.OnProjectGridRefreshed -= count;

        var order = PlayerLoop.ActiveObjects.Select(g => g.name).Where(n => n.StartsWith("Section_") || n.StartsWith("Project_"));
        // Shared projects (owner ben) come before the user's own (anna, the name passed to Build),
        // and each group is sorted by name without regard to case: Kiwi before mango, apple before
        // Zebra.
        Assert.Equal(new[] { "Section_Geteilte Projekte", "Project_shared2", "Project_shared1", "Section_Eigene Projekte", "Project_own2", "Project_own1" }, order);
        Assert.Equal("Zebra", MenuScene.Find("Project_own1/Title").GetComponent<TextMeshProUGUI>().text);
        // own1 has a local copy and keeps full alpha; own2 has none and is dimmed to 0.6.
        Assert.Equal(1f, Alpha("Project_own1/Root"));
        Assert.Equal(0.6f, Alpha("Project_own2/Root"));
        Assert.False(grid.LoadingPanel.activeSelf);
        // Filling the whole list raises exactly one refresh event.
        Assert.Equal(1, refreshed);
    }

    [Fact]
    public void ClickOpensOneOverlayAtATimeWithTheControlsThatFitTheCard()
    {
        SaveSystem.ProjectLoader.SaveProject("a", new ProjectData { projectVersion = 1 });
        ShowList(Project("a", "A", "anna"), Project("b", "B", "anna"));

        MenuScene.Run("click Project_a");
        Assert.Equal("PlayIcon", MenuScene.Find("Project_a/PlayButton").GetComponent<Image>().sprite.name);
        MenuScene.Find("Project_a/DeleteButton");

        MenuScene.Run("click Project_b");
        Assert.False(Has("Project_a/Controls"));
        // b has no local copy, so it shows the download icon and no delete button, while a showed
        // the play icon and both controls.
        Assert.Equal("DownloadIcon", MenuScene.Find("Project_b/PlayButton").GetComponent<Image>().sprite.name);
        Assert.False(Has("Project_b/DeleteButton"));

        // Clicking the open overlay itself closes it.
        MenuScene.Run("click Project_b/Controls");
        Assert.False(Has("Project_b/Controls"));
    }

    [Fact]
    public void HoverFrameShowsInTheStoredAccentColourOrTheFixedOneAndHidesOnExit()
    {
        PlayerPrefs.SetString("UIColorTint_Accent", "#FF000080");
        ShowList(Project("a", "A", "anna"));
        MenuScene.Run("enter Project_a");
        // The stored colour has alpha 0x80, yet the frame is expected to be fully opaque, so only
        // its red, green and blue are used.
        Assert.Equal(new Color(1, 0, 0, 1), MenuScene.Find("Project_a/HoverFrame/Top").GetComponent<Image>().color);
        MenuScene.Run("exit Project_a");
        Assert.False(Has("Project_a/HoverFrame"));

        // A value that is not a colour code falls back to the fixed accent colour checked below.
        PlayerPrefs.SetString("UIColorTint_Accent", "accent");
        ShowList(Project("a", "A", "anna"));
        MenuScene.Run("enter Project_a");
        Assert.Equal(new Color(0.05f, 0.41f, 0.68f, 1f), MenuScene.Find("Project_a/HoverFrame/Left").GetComponent<Image>().color);
    }

    [Fact]
    public void CellsFollowTheViewportWidthAndAContentDraggedBetweenRowsSettlesOnTheNearest()
    {
        ShowList(Enumerable.Range(0, 12).Select(i => Project("p" + i, "P" + i, "ben")).ToArray());
        var grid = MenuScene.Find("Grid").GetComponent<GridLayoutGroup>();
        // The viewport is the canvas less a margin of 20 on each side; the grid pads by one spacing of 15.
        Assert.Equal((1240f - 30 - 30) / 3, grid.cellSize.x, 3);
        Assert.Equal(grid.cellSize.x / 1.333f, grid.cellSize.y, 3);

        MenuScene.Run("size 640 480");
        // At 640 wide the viewport is 600, so cells become (600 − 60) / 3 = 180.
        Assert.Equal((600f - 30 - 30) / 3, grid.cellSize.x, 3);

        float row = grid.cellSize.y + grid.spacing.y;
        // A drag of 1.3 rows lies nearer the first row boundary than the second, so after 120
        // frames the content must rest within half a unit of one row.
        MenuScene.Run("drag " + row * 1.3f);
        MenuScene.Frames(120);
        Assert.InRange(MenuScene.Find("Content").GetComponent<RectTransform>().anchoredPosition.y, row - 0.5f, row + 0.5f);
    }
}
