/*
 * Drives the card actions of play, download and delete through menu commands on a built scene, and
 * checks the space check before a download. Each test starts from an empty data folder that
 * SceneTests provides. Results are checked on disk through ProjectLoader and in the scene through
 * objects found by path, such as dialog buttons and card alphas.
 */
using SaveSystem;
using TMPro;
using UnityEngine;
using Xunit;

public class ActionTests : SceneTests
{
    [Fact]
    public void PlayOnADownloadedCardHostsTheProjectReadFromDisk()
    {
        ProjectLoader.SaveProject("a", new ProjectData { projectName = "A on disk", projectVersion = 1 });
        ShowList(Project("a", "A", "anna"));
        MenuScene.Run("click Project_a");
        MenuScene.Run("click Project_a/PlayButton");
        // The list entry says "A", so this name shows that the project was read from the file
        // saved above and not from the list.
        Assert.Equal("A on disk", Object.FindAnyObjectByType<Network.NetworkController>().hostedProject.projectName);
    }

    [Fact]
    public void DownloadAfterNoWritesNothingAndAfterYesFetchesTheProjectAndScrollsToIt()
    {
        MenuScene.Build(StartServer(), "anna", 640, 480);
        WaitFor(() => Has("Project_buero"));
        // buero has no local copy at first, so its Play button leads to the download question.
        MenuScene.Run("click Project_buero");
        MenuScene.Run("click Project_buero/PlayButton");
        MenuScene.Run("click NoButton");
        Assert.False(Has("GenericField"));
        Assert.Null(ProjectLoader.LoadProject("buero"));

        var content = MenuScene.Find("Content").GetComponent<RectTransform>();
        float scrolled = 0;
        System.Action record = () => scrolled = content.anchoredPosition.y;
        // The handler records the scroll offset at every refresh, so scrolled ends up holding the
        // offset from the last refresh before the wait below ends.
        ProjectGrid.OnProjectGridRefreshed += record;
        MenuScene.Run("click Project_buero/PlayButton");
        MenuScene.Run("click YesButton");
        // Downloaded cards show at alpha 1 and others at 0.6, so alpha 1 marks the end of the
        // download.
        WaitFor(() => Has("Project_buero/Root") && Alpha("Project_buero/Root") == 1);
        ProjectGrid.OnProjectGridRefreshed -= record;
        Assert.Equal("Büro Nord", ProjectLoader.LoadProject("buero").projectName);
        // The card's row lies below the last scroll position, so the grid scrolls as far as it goes.
        Assert.Equal(content.rect.height - MenuScene.Find("Viewport").GetComponent<RectTransform>().rect.height, scrolled, 2);
    }

    [Fact]
    public void AProjectLargerThanTheFreeSpaceGetsOnlyTheInfoDialog()
    {
        var big = Project("big", "Big", "ben");
        // Half of long.MaxValue bytes is far beyond the free space of a real disk, so the download
        // is refused and no question is asked.
        big.projectSize = long.MaxValue / 2;
        ShowList(big);
        MenuScene.Run("click Project_big");
        MenuScene.Run("click Project_big/PlayButton");
        Assert.False(Has("YesButton"));
        Assert.StartsWith("Für „Big“", MenuScene.Find("GenericField/Message").GetComponent<TextMeshProUGUI>().text);
        MenuScene.Run("click OkButton");
        Assert.False(Has("GenericField"));
        Assert.Null(ProjectLoader.LoadProject("big"));
    }

    [Fact]
    public void DeleteAfterYesRemovesTheLocalCopyAndDimsTheCard()
    {
        ProjectLoader.SaveProject("a", new ProjectData { projectVersion = 1 });
        ShowList(Project("a", "A", "anna"));
        MenuScene.Run("click Project_a");
        MenuScene.Run("click Project_a/DeleteButton");
        MenuScene.Run("click YesButton");
        // Two frames give the deletion and the card's update time to run before the checks.
        MenuScene.Frames(2);
        Assert.Null(ProjectLoader.LoadProject("a"));
        Assert.Equal(0.6f, Alpha("Project_a/Root"));
    }
}
