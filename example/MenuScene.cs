// The start: builds what the menu's scene holds, as the Unity player loads it, runs its frames, and takes
// the player's input as lines. Tests build their scene with the same code.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class MenuScene
{
    private static RectTransform _canvas;

    public static ProjectGrid Build(string serverRoot, string username, float width = 1280, float height = 720)
    {
        PlayerLoop.Clear();
        // What sign-in stores.
        PlayerPrefs.SetString("serverRoot", serverRoot);
        PlayerPrefs.SetString("username", username);
        _canvas = (RectTransform)new GameObject("Canvas", typeof(Canvas)).transform;
        _canvas.sizeDelta = new Vector2(width, height);
        Stretched("ProjectManager", typeof(ProjectManager));
        Stretched("NetworkController", typeof(Network.NetworkController));
        // The grid's fields are set before it wakes, as a scene's serialized fields are.
        var gridObj = Stretched("ProjectGrid");
        gridObj.SetActive(false);
        var grid = gridObj.AddComponent<ProjectGrid>();
        grid.defaultThumbnail = Blank(nameof(grid.defaultThumbnail));
        grid.defaultLoadedThumbnail = Blank(nameof(grid.defaultLoadedThumbnail));
        grid.projectSlot = Blank(nameof(grid.projectSlot));
        grid.PlayIcon = Blank(nameof(grid.PlayIcon));
        grid.DeleteIcon = Blank(nameof(grid.DeleteIcon));
        grid.DownloadIcon = Blank(nameof(grid.DownloadIcon));
        grid.LoadingPanel = Stretched("LoadingPanel", typeof(Image));
        grid.LoadingPanel.SetActive(false);
        gridObj.SetActive(true);
        Stretched("UIController", typeof(UIController));
        PlayerLoop.RunFrame();
        return grid;
    }

    static GameObject Stretched(string name, params Type[] components)
    {
        var go = new GameObject(name, components);
        var rt = (RectTransform)go.transform;
        rt.SetParent(_canvas, false);
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.sizeDelta = Vector2.zero;
        return go;
    }

    static Sprite Blank(string name)
    {
        var sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++) PlayerLoop.RunFrame();
    }

    // Frames at about 60 a second, so that the network has the time it takes.
    public static void Wait(int milliseconds)
    {
        var end = DateTime.Now.AddMilliseconds(milliseconds);
        do { PlayerLoop.RunFrame(); Thread.Sleep(16); } while (DateTime.Now < end);
    }

    // Names joined by '/', each found among the active objects below the one before.
    public static GameObject Find(string path)
    {
        var scope = PlayerLoop.ActiveObjects;
        GameObject found = null;
        foreach (var name in path.Split('/'))
        {
            found = scope.FirstOrDefault(g => g.name == name) ?? throw new ArgumentException("not found: " + path);
            scope = found.GetComponentsInChildren<Transform>().Skip(1).Select(t => t.gameObject);
        }
        return found;
    }

    public static void Run(string line)
    {
        string[] words = line.Trim().Split(' ', 2);
        string arg = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            case "click": Find(arg).GetComponent<Button>().onClick.Invoke(); break;
            case "enter": Find(arg).GetComponent<IPointerEnterHandler>().OnPointerEnter(new PointerEventData()); break;
            case "exit": Find(arg).GetComponent<IPointerExitHandler>().OnPointerExit(new PointerEventData()); break;
            case "drag": Drag(Number(arg)); break;
            case "size": _canvas.sizeDelta = new Vector2(Number(arg.Split(' ')[0]), Number(arg.Split(' ')[1])); break;
            case "wait": Wait((int)Number(arg)); break;
            case "show": Console.Write(Show()); break;
            default: throw new ArgumentException("unknown input: " + line);
        }
        PlayerLoop.RunFrame();
    }

    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    // The content follows the pointer for one frame between the start and the end of the drag.
    static void Drag(float y)
    {
        var scroll = UnityEngine.Object.FindAnyObjectByType<ScrollRect>();
        scroll.GetComponent<IBeginDragHandler>().OnBeginDrag(new PointerEventData());
        scroll.content.anchoredPosition += new Vector2(0, y);
        PlayerLoop.RunFrame();
        scroll.GetComponent<IEndDragHandler>().OnEndDrag(new PointerEventData());
    }

    // One line per active object, indented by depth: its rect in canvas units, text, sprite and alpha.
    public static string Show()
    {
        var text = new StringBuilder();
        foreach (var go in PlayerLoop.ActiveObjects)
        {
            int depth = 0;
            for (var t = go.transform.parent; t != null; t = t.parent) depth++;
            var rt = (RectTransform)go.transform;
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            text.Append(' ', depth * 2).Append(go.name).Append(FormattableString.Invariant(
                $" [{corners[0].x:0},{corners[0].y:0} {rt.rect.width:0}x{rt.rect.height:0}]"));
            var label = go.GetComponent<TextMeshProUGUI>();
            if (label != null) text.Append(" text=\"").Append(label.text).Append('"');
            var sprite = go.GetComponent<Image>()?.sprite;
            if (sprite != null) text.Append(" sprite=").Append(sprite.name ?? $"{sprite.texture.width}x{sprite.texture.height}");
            var group = go.GetComponent<CanvasGroup>();
            if (group != null) text.Append(FormattableString.Invariant($" alpha={group.alpha:0.##}"));
            text.AppendLine();
        }
        return text.ToString();
    }
}
