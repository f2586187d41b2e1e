// The host: does the engine's part for the game. It starts the game server stand-in, opens the
// saved preferences, builds the scene and runs frames for the commands typed on standard input.
using System;
using System.Globalization;
using System.IO;

using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        string prefs = args.Length == 2 && args[0] == "--prefs" ? args[1]
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".wordgame", "prefs.json");
        using (GameServer server = new GameServer())
        {
            MainScene.ServerAddress = server.Address;
            PlayerPrefs.Open(prefs);
            Engine.Load(MainScene.Build);
            Engine.Frame();
            string line;
            while (!Engine.quitting && (line = Console.ReadLine()) != null)
            {
                Execute(line);
            }
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Runs one command: wait SECONDS, click TARGET, drag FROM TO, show [PATH] or push MESSAGE.
    /// </summary>
    public static void Execute(string line)
    {
        string[] parts = line.Trim().Split(' ', 2);
        string arg = parts.Length > 1 ? parts[1].Trim() : "";
        switch (parts[0])
        {
            case "":
                break;
            case "wait":
                Engine.Run(float.Parse(arg, CultureInfo.InvariantCulture));
                break;
            case "click":
                Drag(arg, arg);
                break;
            case "drag":
                // Paths may hold spaces: the first split where both sides are targets is taken.
                for (int i = arg.IndexOf(' '); i > 0; i = arg.IndexOf(' ', i + 1))
                {
                    if (Point(arg.Substring(0, i)) != null && Point(arg.Substring(i + 1)) != null)
                    {
                        Drag(arg.Substring(0, i), arg.Substring(i + 1));
                        return;
                    }
                }
                Console.WriteLine("no such targets: " + arg);
                break;
            case "show":
                if (arg.Length == 0)
                {
                    foreach (GameObject root in Engine.Roots)
                    {
                        ShowTexts(root.transform, root.name);
                    }
                }
                else
                {
                    ShowObject(arg);
                }
                break;
            case "push":
                OneSignal.Deliver(arg);
                break;
            default:
                Console.WriteLine("unknown command: " + parts[0]);
                break;
        }
    }

    /// <summary>
    /// Presses on FROM, moves to TO over a few frames and releases there.
    /// </summary>
    private static void Drag(string from, string to)
    {
        Vector3? start = Point(from), end = Point(to);
        if (start == null || end == null)
        {
            Console.WriteLine("no such target: " + (start == null ? from : to));
            return;
        }
        Engine.Press(start.Value);
        Engine.Frame();
        for (int i = 1; i <= 5 && from != to; i++)
        {
            Engine.Move(Vector3.Lerp(start.Value, end.Value, i / 5f));
            Engine.Frame();
        }
        Engine.Release();
        Engine.Frame();
    }

    /// <summary>
    /// The screen point of a target: a world point "x,y", or an object path at its collider's
    /// centre or else its position.
    /// </summary>
    private static Vector3? Point(string target)
    {
        string[] xy = target.Split(',');
        float x, y;
        if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
            && float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
        {
            return Camera.main.WorldToScreenPoint(new Vector3(x, y, 0));
        }
        GameObject go = Engine.Find(target);
        if (go == null)
        {
            return null;
        }
        Collider2D col = go.GetComponent<Collider2D>();
        return Camera.main.WorldToScreenPoint(col != null ? col.bounds.center : go.transform.position);
    }

    private static void ShowTexts(Transform t, string path)
    {
        if (!t.gameObject.activeSelf)
        {
            return;
        }
        TextMesh tm = t.GetComponent<TextMesh>();
        if (tm != null && tm.text.Length > 0)
        {
            Console.WriteLine(path + ": " + tm.text.Replace("\n", "\\n"));
        }
        foreach (Transform child in t)
        {
            ShowTexts(child, path + "/" + child.name);
        }
    }

    private static void ShowObject(string path)
    {
        GameObject go = Engine.Find(path);
        if (go == null)
        {
            Console.WriteLine("no such object: " + path);
            return;
        }
        SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
        Collider2D col = go.GetComponent<Collider2D>();
        Console.WriteLine(path + ": active " + go.activeInHierarchy + ", position " + go.transform.position + ", scale " + go.transform.localScale
            + (sr != null ? ", sprite " + sr.sprite + ", colour " + sr.color : "")
            + (col != null ? ", collider " + (col.enabled ? "on" : "off") : ""));
    }
}
