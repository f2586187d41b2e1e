using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using LitJson;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the game as the host does: a fresh preferences file, the game server stand-in on a free
/// port, the scene from MainScene, and the host's own commands for frames and the pointer.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly GameServer server = new GameServer();
    private readonly string prefs = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
    private readonly StringWriter output = new StringWriter();
    private readonly TextWriter console = Console.Out;

    protected GameTest()
    {
        MainScene.ServerAddress = server.Address;
        PlayerPrefs.Open(prefs);
        Console.SetOut(output);
    }

    public void Dispose()
    {
        Console.SetOut(console);
        server.Dispose();
        File.Delete(prefs);
    }

    protected string Log => output.ToString();

    protected static GameManager Gm => Camera.main.GetComponent<GameManager>();

    protected static DatabaseManager Dm => Camera.main.GetComponent<DatabaseManager>();

    /// <summary>
    /// Starts the game as the host does, on the preferences saved so far.
    /// </summary>
    protected void Launch(params string[] commands)
    {
        PlayerPrefs.Save();
        PlayerPrefs.Open(prefs);
        Engine.Load(MainScene.Build);
        Engine.Frame();
        Run(commands);
    }

    protected static void Run(params string[] commands)
    {
        foreach (string command in commands)
        {
            Program.Execute(command);
        }
    }

    /// <summary>
    /// Progress as an earlier run leaves it: the tutorial done and, per category in order, its
    /// first words answered.
    /// </summary>
    protected static void Saved(params int[] answered)
    {
        PlayerPrefs.SetInt("Tutorial", 1);
        Dictionary<string, List<DatabaseManager.UserStat>> stats = new Dictionary<string, List<DatabaseManager.UserStat>>();
        for (int c = 0; c < answered.Length; c++)
        {
            stats[(c + 1).ToString()] = Enumerable.Range(c * 5 + 1, answered[c])
                .Select(id => new DatabaseManager.UserStat { id = id, correct = 1, current = 1 }).ToList();
        }
        PlayerPrefs.SetString("userStats", JsonMapper.ToJson(stats));
    }

    protected static GameObject Find(string path) => Engine.Find(path);

    protected static string Text(string path) => Find(path).GetComponent<TextMesh>().text;

    protected static string SpriteOf(string path) => Find(path).GetComponent<SpriteRenderer>().sprite.name;

    protected static Vector3 Position(string path) => Find(path).transform.position;

    protected static int Rows => Find("Words").transform.childCount;

    /// <summary>
    /// Drags the right word whose hidden number is <paramref name="number"/> onto row
    /// <paramref name="row"/>'s left word.
    /// </summary>
    protected static void Match(int row, int number)
    {
        string right = Enumerable.Range(0, Rows).Select(j => "Words/Words" + j + "/Word Right")
            .First(p => Text(p + "/Circle/Number") == number.ToString());
        Run("drag " + right + " Words/Words" + row + "/Word Left", "wait 0.6");
    }

    /// <summary>
    /// Matches every row, rightly or each to the next row's meaning.
    /// </summary>
    protected static void MatchAll(bool correct = true)
    {
        int rows = Rows;
        for (int i = 0; i < rows; i++)
        {
            Match(i, correct ? i + 1 : (i + 1) % rows + 1);
        }
    }

    /// <summary>
    /// Plays the last word of the last category, so that every category is done.
    /// </summary>
    protected void EndOfGame()
    {
        Saved(5, 5, 5, 5, 5, 4);
        Launch("wait 4", "click Boxes/Box6", "wait 3");
        MatchAll();
        Run("click FooterContest/Finish", "wait 1.5", "click FooterContest/Finish", "wait 2");
    }

    protected static void Near(float expected, float actual)
    {
        Assert.InRange(actual, expected - 0.01f, expected + 0.01f);
    }
}
