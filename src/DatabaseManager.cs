using System.Collections.Generic;

using LitJson;
using UnityEngine;

/// <summary>
/// Holds the word data and the player's saved progress: which words of each category have been
/// answered, and how far each category is.
/// </summary>
public class DatabaseManager : MonoBehaviour
{
    public class Word
    {
        public int id;
        public string en1;
        public string en2;
        public string tr1;
    }

    public class Category
    {
        public string id;
        public string name;
        public List<Word> words;
    }

    /// <summary>
    /// The word data file: the categories in box order.
    /// </summary>
    public class WordData
    {
        public List<Category> categories;
    }

    public class UserStat
    {
        public int id;
        public int correct;
        public int wrong;
        public int current;
    }

    public class UserStatsDB
    {
        /// <summary>
        /// Category id to the stats of its words; a category is unlocked once it has an entry.
        /// </summary>
        public Dictionary<string, List<UserStat>> userStats;
        /// <summary>
        /// Category id to its answered share, 0 to 1; every category has an entry.
        /// </summary>
        public Dictionary<string, float> completePercent;

        public UserStatsDB(List<string> ctgOrder)
        {
            userStats = new Dictionary<string, List<UserStat>>();
            completePercent = new Dictionary<string, float>();
            foreach (string ctgID in ctgOrder)
            {
                completePercent[ctgID] = 0;
            }
        }
    }

    public TextAsset wordsData;

    public List<string> ctgOrder;
    public string currentCategoryID;
    public UserStatsDB userStatsDB;
    public List<Word> userNotAnswered;
    public bool gameCompleted;

    private Dictionary<string, List<Word>> words;

    private GameManager gm;
    private PopupManager pm;

    private void Awake()
    {
        gm = GetComponent<GameManager>();
        pm = GetComponent<PopupManager>();

        ctgOrder = new List<string>();
        words = new Dictionary<string, List<Word>>();
        foreach (Category category in JsonMapper.ToObject<WordData>(wordsData.text).categories)
        {
            ctgOrder.Add(category.id);
            words[category.id] = category.words;
        }

        userStatsDB = new UserStatsDB(ctgOrder);
        if (PlayerPrefs.HasKey("userStats"))
        {
            userStatsDB.userStats = JsonMapper.ToObject<Dictionary<string, List<UserStat>>>(PlayerPrefs.GetString("userStats"));
        }
    }

    private void Start()
    {
        CalculateCategoryPercentages();
        gm.GetCategoriesToScene();
    }

    /// <summary>
    /// A word is answered once it has been matched correctly.
    /// </summary>
    private bool IsAnswered(string ctgID, Word word)
    {
        List<UserStat> stats;
        return userStatsDB.userStats.TryGetValue(ctgID, out stats) && stats.Exists(us => us.id == word.id && us.correct > 0);
    }

    private int AnsweredCount(string ctgID)
    {
        return words[ctgID].FindAll(w => IsAnswered(ctgID, w)).Count;
    }

    public void GetUserNotAnsweredWords()
    {
        userNotAnswered = words[currentCategoryID].FindAll(w => !IsAnswered(currentCategoryID, w));
        gameCompleted = userNotAnswered.Count == 0;
    }

    /// <summary>
    /// A category at 100 % unlocks the next one by giving it an empty entry in userStats. The
    /// level is the answered share of all words.
    /// </summary>
    public void CalculateCategoryPercentages()
    {
        int answered = 0;
        int total = 0;
        for (int i = 0; i < ctgOrder.Count; i++)
        {
            int count = AnsweredCount(ctgOrder[i]);
            int ctgTotal = words[ctgOrder[i]].Count;
            userStatsDB.completePercent[ctgOrder[i]] = (float)count / ctgTotal;
            answered += count;
            total += ctgTotal;

            if (count == ctgTotal && i + 1 < ctgOrder.Count && !userStatsDB.userStats.ContainsKey(ctgOrder[i + 1]))
            {
                userStatsDB.userStats[ctgOrder[i + 1]] = new List<UserStat>();
            }
        }

        gm.SetUserLevel((float)answered / total);
    }

    public float CalculateCurrentCategoryPercentage()
    {
        return (float)AnsweredCount(currentCategoryID) / words[currentCategoryID].Count;
    }

    public void SaveUserStats()
    {
        PlayerPrefs.SetString("userStats", JsonMapper.ToJson(userStatsDB.userStats));
        PlayerPrefs.Save();
    }

    public void ClearCache()
    {
        PlayerPrefs.DeleteKey("userStats");
        gm.SetCache();
    }

    public void CheckGameCompleted()
    {
        foreach (float percent in userStatsDB.completePercent.Values)
        {
            if (percent < 1)
            {
                return;
            }
        }

        gm.DeactivateButtons();
        pm.ShowPopupEndOfGame();
    }
}
