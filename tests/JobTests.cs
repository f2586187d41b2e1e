/*
 * Drives the game end to end, one test per player-facing job. Each test can seed stored progress
 * with Saved, start the scene with Launch, and feed further commands through Run: "wait N"
 * advances time, "click path" presses an object, "drag from to" moves between objects or x,y
 * points, and "push text" delivers a message. Assertions then read scene objects found by
 * hierarchy path, PlayerPrefs keys, the game manager, and the captured log.
 */
using System;
using System.Linq;

using UnityEngine;
using Xunit;

/// <summary>
/// One test a job, each through the scene and the host's commands.
/// </summary>
public class JobTests : GameTest
{
    [Fact]
    public void Launch_FirstRunShowsTutorialAndOnlyTheFirstCategory()
    {
        // Nothing is seeded before Launch, so the asserts describe a first start: the tutorial is
        // showing and Box1 takes clicks while Box2's collider is off.
        Launch("wait 4");

        Assert.True(Find("Tutorial1").activeSelf);
        Near(0, Find("Boxes/Box2").transform.localPosition.x);
        Assert.True(Find("Boxes/Box1").GetComponent<Collider2D>().enabled);
        Assert.True(Find("Boxes/Box1").GetComponent<StartButtonHandler>().allowClick);
        Assert.False(Find("Boxes/Box2").GetComponent<Collider2D>().enabled);
    }

    [Fact]
    public void Launch_SavedProgressShowsUnlockedBoxesStarAndLevel()
    {
        Saved(5, 2);
        Launch("wait 4");

        Assert.False(Find("Tutorial1").activeSelf);
        Assert.True(Find("Boxes/Box1/Star").activeSelf);
        Assert.True(Find("Boxes/Box2").GetComponent<Collider2D>().enabled);
        // The progress bar's fill is read from its local x scale, so 0.4 is the fill expected from
        // the seeded progress.
        Near(0.4f, Find("Boxes/Box2/ProgressParent/Progress").transform.localScale.x);
        Assert.False(Find("Boxes/Box3").GetComponent<Collider2D>().enabled);
        Assert.Equal("Seviye 23", Text("Footer/LevelText"));
    }

    [Fact]
    public void ChooseCategory_SwapsHeadersAndDealsTheRoundWithTimer()
    {
        Saved(5);
        Launch("wait 4", "click Boxes/Box2", "wait 3");

        Assert.Equal("Verbs", Text("HeaderContest/CategoryHeader"));
        Assert.Equal("%0.0", Text("HeaderContest/CategoryPercent"));
        Near(0, Find("HeaderContest").transform.localPosition.y);
        Near(3, Find("Header").transform.localPosition.y);
        Assert.Equal(2, Rows);
        Near(-1.5f, Position("Words/Words1/Word Left").x);
        // Row 0's left word must come from these five words, the pool this category deals from.
        Assert.Contains(Text("Words/Words0/Word Left/Text"), new[] { "Acquire", "Abandon", "Enhance", "Reveal", "Assume" });
        // In a timed round the bar has already started shrinking, so its scale lies between 1 and
        // the full 57.6 that the tutorial round keeps.
        Assert.InRange(Find("HeaderContest/TimeBarMiddle").transform.localScale.x, 1, 57);
    }

    [Fact]
    public void ChooseCategory_InTheTutorialDealsOneRowWithoutTimer()
    {
        Launch("wait 4", "click Boxes/Box1", "wait 4");

        Assert.Equal(1, Rows);
        Assert.True(Find("Tutorial2").activeSelf);
        Assert.Contains("finish", Gm.tutorials[0].triggers);
        // 57.6 is the bar's untouched length, so four seconds after the click no timer has run.
        Near(57.6f, Find("HeaderContest/TimeBarMiddle").transform.localScale.x);
    }

    [Fact]
    public void Match_ConnectsSwapsAnOccupiedRowAndReturnsAMissedDrop()
    {
        Saved();
        Launch("wait 4", "click Boxes/Box1", "wait 3");
        float row1 = Position("Words/Words1/Word Left").y;

        // Dropping a right word on its row's left word pulls the pair in from x ±1.5 to ±1.1 and
        // switches to the connected sprite.
        Run("drag Words/Words0/Word Right Words/Words0/Word Left", "wait 0.6");
        Near(1.1f, Position("Words/Words0/Word Right").x);
        Near(-1.1f, Position("Words/Words0/Word Left").x);
        Assert.Equal("RightConnected", SpriteOf("Words/Words0/Word Right"));

        // Dropping row 1's right word on row 0's left word takes row 0's slot. The right word that
        // was there moves into row 1's free slot, at x 1.5 and row 1's y.
        Run("drag Words/Words1/Word Right Words/Words0/Word Left", "wait 0.6");
        DragAndDropManager.RowInfo[] rows = Camera.main.GetComponent<DragAndDropManager>().rowInfos.ToArray();
        Assert.Same(Find("Words/Words1/Word Right"), rows[0].rightHandSide.gameObject);
        Assert.True(rows[0].isConnected);
        Assert.False(rows[1].isConnected);
        Near(1.5f, Position("Words/Words0/Word Right").x);
        Near(row1, Position("Words/Words0/Word Right").y);

        // A drop at the empty point 0,-2 hits no word, so the dragged word returns to x 1.5 and
        // row 0's left word goes back to -1.5, disconnected and idle.
        Run("drag Words/Words1/Word Right 0,-2", "wait 0.6");
        Assert.False(rows[0].isConnected);
        Near(1.5f, Position("Words/Words1/Word Right").x);
        Near(-1.5f, Position("Words/Words0/Word Left").x);
        Assert.Equal("RightIdle", SpriteOf("Words/Words1/Word Right"));
    }

    [Fact]
    public void Finish_MarksTheRowsSavesTheStatsAndUpdatesThePercent()
    {
        Saved();
        Launch("wait 4", "click Boxes/Box1", "wait 3");
        Match(0, 1);
        // Finishing marks correct rows with the correct sprite and a circle, leaves the others
        // idle, and turns the button into Next. One correct word gives 20.0 percent, one of five.
        Run("click FooterContest/Finish", "wait 1");

        Assert.Equal(ScreenMode.DICTIONARY, Gm.screenMode);
        Assert.Equal("LeftCorrect", SpriteOf("Words/Words0/Word Left"));
        Assert.Equal("LeftIdle", SpriteOf("Words/Words1/Word Left"));
        Assert.True(Find("Words/Words0/Word Left/Circle").activeSelf);
        Assert.Equal("Next", SpriteOf("FooterContest/Finish"));
        Assert.Equal("%20.0", Text("HeaderContest/CategoryPercent"));
        Assert.Contains("\"correct\":1", PlayerPrefs.GetString("userStats"));
    }

    [Fact]
    public void Finish_WhenTheTimerRunsOut()
    {
        Saved();
        Launch("wait 4", "click Boxes/Box1", "wait 3");
        Assert.Equal(ScreenMode.CONTEST, Gm.screenMode);

        // Fifteen idle seconds let the timer end the round by itself. Nothing was matched, so the
        // percent stays at 0.0.
        Run("wait 15");

        Assert.Equal(ScreenMode.DICTIONARY, Gm.screenMode);
        Assert.True(Find("Words/Words1/Word Right/Circle").activeSelf);
        Assert.Equal("%0.0", Text("HeaderContest/CategoryPercent"));
    }

    [Fact]
    public void Dictionary_TypesOutTheEnglishAndTurkishOfADroppedWord()
    {
        Saved(5, 5, 5, 5);
        Launch("wait 4", "click Boxes/Box5", "wait 3", "click FooterContest/Finish", "wait 1.5");
        string word = Text("Words/Words0/Word Left/Text");

        // The assertions below find the shown word in the phrasal list and expect the Turkish at
        // the same index. For example, "Give up" sits at index 1, so the TR line must read
        // "Vazgeçmek".
        Run("drag Words/Words0/Word Left FooterContest/DictRect", "wait 2");

        Assert.Equal(word, Text("FooterContest/DictWords/EN"));
        string[] phrasal = { "Carry out", "Give up", "Look into", "Put off", "Turn down" };
        string[] turkish = { "Yerine getirmek", "Vazgeçmek", "Araştırmak", "Ertelemek", "Reddetmek" };
        Assert.Equal(turkish[Array.IndexOf(phrasal, word)], Text("FooterContest/DictWords/TR"));
    }

    [Fact]
    public void Next_DealsANewRoundOfUnansweredWords()
    {
        Saved();
        Launch("wait 4", "click Boxes/Box1", "wait 3");
        MatchAll();
        string[] answered = { Text("Words/Words0/Word Left/Text"), Text("Words/Words1/Word Left/Text") };
        // Finish is clicked twice: the first ends the round and turns the button into Next, and
        // the second deals a fresh round.
        Run("click FooterContest/Finish", "wait 1.5", "click FooterContest/Finish", "wait 2");

        Assert.Equal(ScreenMode.CONTEST, Gm.screenMode);
        Assert.Equal("Finish", SpriteOf("FooterContest/Finish"));
        Assert.Equal(2, Rows);
        Assert.DoesNotContain(Text("Words/Words0/Word Left/Text"), answered);
        Assert.DoesNotContain(Text("Words/Words1/Word Left/Text"), answered);
    }

    [Fact]
    public void Next_AfterAFinishedCategoryReturnsAndUnlocksTheNext()
    {
        Saved(4);
        Launch("wait 4", "click Boxes/Box1", "wait 3");
        Assert.Equal(1, Rows);
        MatchAll();
        // With a single row dealt, one perfect round finishes the category. After the wait the
        // categories are back, Box1 has its star and Box2 accepts clicks.
        Run("click FooterContest/Finish", "wait 1.5", "click FooterContest/Finish", "wait 6");

        Near(0, Find("Header").transform.localPosition.y);
        Assert.True(Find("Boxes/Box1/Star").activeSelf);
        Assert.True(Find("Boxes/Box2").GetComponent<StartButtonHandler>().allowClick);
        Assert.Equal(0, Rows);
    }

    [Fact]
    public void Tutorial_RunsItsStepsAndEndsAtNext()
    {
        Launch("wait 4", "click Boxes/Box1", "wait 3");
        MatchAll();
        Run("wait 1");
        Assert.True(Find("Tutorial3").activeSelf);

        Run("click FooterContest/Finish", "wait 1.5");
        Assert.True(Find("Tutorial4").activeSelf);
        // While the tutorial runs, the streak key is not written.
        Assert.False(PlayerPrefs.HasKey("currentCorrectCount"));
        Run("drag Words/Words0/Word Left FooterContest/DictRect", "wait 3.5");
        Assert.True(Find("Tutorial5").activeSelf);

        Run("click FooterContest/Finish", "wait 2");
        // The last Next stores the tutorial as done and deals a normal two-row round with the back
        // button usable.
        Assert.Equal(1, PlayerPrefs.GetInt("Tutorial"));
        Assert.Equal(2, Rows);
        Assert.True(Gm.bbh.allowClick);
    }

    [Fact]
    public void Back_ReturnsToTheCategories()
    {
        Saved();
        Launch("wait 4", "click Boxes/Box1", "wait 3", "click HeaderContest/Back", "wait 5");

        Near(0, Find("Header").transform.localPosition.y);
        Near(3, Find("HeaderContest").transform.localPosition.y);
        Near(0, Find("Boxes/Box1").transform.localPosition.x);
        Assert.True(Find("Boxes/Box1").GetComponent<StartButtonHandler>().allowClick);
        Assert.Equal(0, Rows);
    }

    [Fact]
    public void Back_WithEveryCategoryDoneShowsTheEndOfGamePopup()
    {
        EndOfGame();

        Assert.True(Find("PopupParent").activeSelf);
        Near(1, Find("PopupParent/Popup").transform.localScale.x);
        Assert.Equal("Tebrikler!", Text("PopupParent/Popup/Header"));
        Assert.True(Find("PopupParent/Popup/GameEndButtons").activeSelf);
        Assert.False(Gm.fbh.allowClick);
        // The popup leaves the boxes usable, so Box1 still opens its category.
        Run("wait 3", "click Boxes/Box1", "wait 3");
        Assert.Equal("Linking Words", Text("HeaderContest/CategoryHeader"));
    }

    [Fact]
    public void Popup_RestartClearsProgressAndReloads()
    {
        EndOfGame();
        // Restart wipes stats and streak and reloads into a fresh start, with no star and Box2
        // locked again.
        Run("click PopupParent/Popup/GameEndButtons/Restart", "wait 4");

        Assert.False(PlayerPrefs.HasKey("userStats"));
        Assert.Equal(0, PlayerPrefs.GetInt("currentCorrectCount"));
        Assert.False(Find("PopupParent").activeSelf);
        Assert.False(Find("Boxes/Box1/Star").activeSelf);
        Assert.False(Find("Boxes/Box2").GetComponent<Collider2D>().enabled);
        Assert.True(Find("Boxes/Box1").GetComponent<StartButtonHandler>().allowClick);
    }

    [Fact]
    public void Popup_QuitEndsTheGame()
    {
        EndOfGame();
        Run("click PopupParent/Popup/GameEndButtons/Quit");

        Assert.True(Engine.quitting);
    }

    [Fact]
    public void Popup_CloseHidesIt()
    {
        EndOfGame();
        Run("click PopupParent/Popup/GameEndButtons/Close", "wait 1.5");

        Assert.False(Find("PopupParent").activeSelf);

        // A popup shown while the last one is still closing stays shown.
        PopupManager pm = Camera.main.GetComponent<PopupManager>();
        // This reopens the closed popup so that it can be closed again at a known moment.
        pm.ShowPopup("Header", "Content");
        Run("wait 1.5", "click PopupParent/Popup/GameEndButtons/Close", "wait 0.5");
        // This call comes half a second after Close, and after 1.5 seconds the popup must be fully
        // open at scale 1.
        pm.ShowPopup("Header", "Content");
        Run("wait 1.5");
        Assert.True(Find("PopupParent").activeSelf);
        Near(1, Find("PopupParent/Popup").transform.localScale.x);
    }

    [Fact]
    public void Sound_OffIsKeptOnTheNextStart()
    {
        Saved();
        Launch("wait 4", "click Header/Sound");
        Assert.All(Camera.main.GetComponents<AudioSource>(), s => Assert.Equal(0, s.volume));

        // The second Launch starts the scene again, and the off setting must survive it, both on
        // the sprite and on every audio source.
        Launch("wait 4");
        Assert.Equal("SoundOff", SpriteOf("Header/Sound"));
        Assert.All(Camera.main.GetComponents<AudioSource>(), s => Assert.Equal(0, s.volume));
        Run("click Header/Sound");
        Assert.All(Camera.main.GetComponents<AudioSource>(), s => Assert.Equal(1, s.volume));
    }

    [Fact]
    public void Exit_QuitsTheGame()
    {
        Saved();
        Launch("wait 4", "click Header/Exit");

        Assert.True(Engine.quitting);
    }

    [Fact]
    public void Logo_OpensItsAddress()
    {
        Saved();
        Launch("wait 4", "click Header/Logo");

        Assert.Contains("OpenURL http://www.ralnoria.com/", Log);
    }

    [Fact]
    public void Scroll_ByTouchSnapsBackAtBothEnds()
    {
        Saved();
        // The boxes rest at y 3. Dragging 0.6 down pulls them past that end, and after a second
        // they snap back to 3.
        Launch("wait 4", "drag 2.5,0 2.5,-0.6");
        Assert.InRange(Position("Boxes").y, 2.4f, 2.9f);
        Run("wait 1");
        Near(3, Position("Boxes").y);

        // A 2-unit upward drag would reach 5, but the list settles at 4.2, its other end.
        Run("drag 2.5,0 2.5,2", "wait 1");
        Near(4.2f, Position("Boxes").y);
    }

    [Fact]
    public void Server_DataSchedulesTheNotificationsStillAhead()
    {
        // A Wednesday: the week ends on Saturday at 23:59:59, so the entries for Sunday to Tuesday
        // have passed.
        server.Clock = () => new DateTime(2026, 12, 9, 10, 0, 0);
        // The server clock is fixed so that the computed week end and the notifications that
        // remain are known in advance.
        Launch();

        Assert.Contains("Server Time: 2026-12-09 10:00:00", Log);
        Assert.Contains("YarismaEnd Time: 2026-12-12 23:59:59", Log);
        AlarmReceiver.LocalNotification[] scheduled = Camera.main.GetComponent<AlarmReceiver>().notifications.ToArray();
        // Eight entries are expected, two each for ids 3 through 6, and no entry for an earlier
        // id.
        Assert.Equal(new[] { 3, 3, 4, 4, 5, 5, 6, 6 }, scheduled.Select(n => n.id));
        Assert.StartsWith("Evidence", scheduled[0].message);
        // 9000 seconds is two and a half hours ahead of the local clock at check time, and the
        // ten-second window absorbs time spent during the run.
        Assert.InRange((scheduled[0].fireTime - DateTime.Now).TotalSeconds, 8990, 9000);
    }

    [Fact]
    public void Server_FailedRequestIsLogged()
    {
        // With the server disposed before launch, the time request fails. It must be logged, and
        // nothing gets scheduled.
        server.Dispose();
        Launch();

        Assert.Contains("Tried to request -> /game/time", Log);
        Assert.Contains("ERROR", Log);
        Assert.Empty(Camera.main.GetComponent<AlarmReceiver>().notifications);
    }

    [Fact]
    public void Push_MessageReachesTheHandler()
    {
        // The push text must arrive in the log unchanged, prefixed by the handler.
        Launch("push Yeni kelimeler geldi");

        Assert.Contains("Push Message: Yeni kelimeler geldi", Log);
    }
}
