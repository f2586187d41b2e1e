/*
 * Checks two scoring rules through full rounds: how many perfect rounds add a row, and that only a
 * correct match removes a word from the unanswered pool.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// The rules the jobs rest on: the row-growth streak and when a word counts as answered.
/// </summary>
public class RuleTests : GameTest
{
    /// <summary>
    /// The row count and streak are seeded, then a perfect or flawed round follows. With two rows
    /// and a streak of one, a perfect round makes three rows and resets the streak. A flaw resets
    /// it with no growth, and at five rows nothing changes.
    /// </summary>
    [Theory]
    [InlineData(2, 1, true, 3, 0)]
    [InlineData(2, 1, false, 2, 0)]
    [InlineData(5, 4, true, 5, 4)]
    public void Rows_GrowAfterAsManyPerfectRoundsAsRowsBelowTheCap(int rows, int streak, bool perfect, int rowsAfter, int streakAfter)
    {
        Saved();
        PlayerPrefs.SetInt("maxWordCount", rows);
        PlayerPrefs.SetInt("currentCorrectCount", streak);
        Launch("wait 4", "click Boxes/Box1", "wait 3");
        Assert.Equal(rows, Rows);
        MatchAll(perfect);
        Run("click FooterContest/Finish", "wait 1.5");

        Assert.Equal(rowsAfter, PlayerPrefs.GetInt("maxWordCount"));
        Assert.Equal(streakAfter, PlayerPrefs.GetInt("currentCorrectCount"));
    }

    [Fact]
    public void Words_CountAsAnsweredOnlyOnceMatchedCorrectly()
    {
        Saved();
        Launch("wait 4", "click Boxes/Box1", "wait 3");
        Match(0, 1);
        Run("click FooterContest/Finish", "wait 1.5");
        Assert.Equal("%20.0", Text("HeaderContest/CategoryPercent"));

        Run("click FooterContest/Finish", "wait 2");
        // A wrong round leaves the percent and the four unanswered words unchanged and only adds
        // to the wrong count.
        Assert.Equal(4, Dm.userNotAnswered.Count);
        MatchAll(false);
        Run("click FooterContest/Finish", "wait 1.5");
        Assert.Equal("%20.0", Text("HeaderContest/CategoryPercent"));
        Assert.Contains("\"wrong\":1", PlayerPrefs.GetString("userStats"));

        Run("click FooterContest/Finish", "wait 2");
        Assert.Equal(4, Dm.userNotAnswered.Count);
    }
}
