/*
 * Runs the word-matching game's only scene. On load it restores tutorial and difficulty state from
 * PlayerPrefs, parks the category boxes off-screen, and fetches server time, contest end time and
 * notification texts; local notifications are scheduled once all three replies have parsed. A
 * round starts when a category box is clicked: boxes and menu bars slide out, GetRandomWords
 * builds rows whose right-hand column is shuffled, and a timer (skipped in the tutorial) ends the
 * round through FinishButtonClicked. SaveUserStatsRoutie scores each row by comparing circle
 * numbers, updates per-word stats and row-count progression, and opens the dictionary panel.
 * Coroutines are started by name so that StopCoroutine with the same name cancels every running
 * instance before a restart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using LitJson;
using UnityEngine;

using Random = UnityEngine.Random;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// One notification entry from the platformBildirim reply. LitJson fills these properties by
    /// matching JSON keys to the property names, so renaming a property stops it from being filled.
    /// Only description is read here, as the notification body.
    /// </summary>
    public class PlatformBildirim
	{
		public PlatformBildirim()
		{
		}

		public string id { get; set; }
		public string date { get; set; }
		public string description { get; set; }     
	}

	/// <summary>
	/// Root object of the platformBildirim reply. The JSON must carry a platformBildirim array, and
	/// its entry count sets how many notifications SetLocalNotifications schedules.
	/// </summary>
	public class PlatformNotifications
	{
		public PlatformNotifications()
		{
		}

		public List<PlatformBildirim> platformBildirim { get; set; }     
	}

    /// <summary>
    /// Base URL that SendRequest puts in front of every request path.
    /// </summary>
    public string domainPrefix = "https://wordgame.example";

    /// <summary>
    /// Upper limit for maxWordRow. Once the row count equals it, UpdateUserStats no longer changes
    /// the streak or the row count.
    /// </summary>
    public int maxWordRowCap;
    /// <summary>
    /// Rows per round. Awake loads it from PlayerPrefs: 1 in the tutorial, 2 by default.
    /// UpdateUserStats raises it, and GetRandomWords takes at most this many words.
    /// </summary>
    [HideInInspector]
    public int maxWordRow;
    /// <summary>
    /// Vertical gap between word rows; GetRandomWords uses it to centre the rows around
    /// wordsParent.
    /// </summary>
    public float distanceBetweenRows;
    /// <summary>
    /// Round length in seconds per row count: entry n-1 is used for a round of n rows. It therefore
    /// needs an entry for every row count a round can have.
    /// </summary>
    public float[] contestTimerArray;

    /// <summary>
    /// Parent of the category boxes. Awake records each child's rest position and then offsets the
    /// child off-screen.
    /// </summary>
    public GameObject boxParent;
    public GameObject wordsParent;
    public GameObject wordsPrefab;

    /// <summary>
    /// easing drives category entry, header/footer moves and progress bars. easingOut drives
    /// categories leaving, wordsEnterEasing drives word halves sliding in, and starEasing drives
    /// the star's scale pop.
    /// </summary>
    public AnimationCurve easing;
    public AnimationCurve easingOut;
    public AnimationCurve wordsEnterEasing;
    public AnimationCurve starEasing;

    public FinishButtonHandler fbh;
    public BackButtonHandler bbh;
    public LogoButtonHandler lbh;
    public SoundButtonHandler soundBH;
    public ExitButtonHandler ebh;

    /// <summary>
    /// Header and footer elements of the category screen and of the contest screen. The MoveIn and
    /// MoveOut coroutines slide them between their rest positions and 3 units off-screen.
    /// </summary>
    public GameObject[] headerElements;
    public GameObject[] footerElements;
    public GameObject[] headerElementsContest;
    public GameObject[] footerElementsContest;
    /// <summary>
    /// Index 0 is the finish button's look during a round. Index 1 is set once SaveUserStatsRoutie
    /// has scored the round.
    /// </summary>
    public Sprite[] finishNextSprites;

    /// <summary>
    /// Parts of the dictionary panel. Start stretches the middle bars and dictRect across the gap
    /// to the right bars, and ActivateDictionary fades out the icon parts.
    /// </summary>
    public GameObject dictMiddleBar;
    public GameObject dictRightBar;
    public GameObject dictRect;
    public GameObject dictWordsParent;
    public GameObject dictMiddleBarIcon;
    public GameObject dictRightBarIcon;
    public GameObject dictLeftBarIcon;
    public GameObject dictRectIcon;

    /// <summary>
    /// Round timer bar. Start sets all three pieces to aspectFactor wide; StartContestTimer shrinks
    /// the middle piece and blends its colour from the start colour to the end colour.
    /// </summary>
    public GameObject timeBarBottom;
    public GameObject timeBarMiddle;
    public GameObject timeBarTop;
    public Color timeBarStartColor;
    public Color timeBarEndColor;

    public TextMesh categoryHeaderMesh;
    public TextMesh categoryPercentMesh;
    public GameObject levelBar;
    public TextMesh levelText;

    public SpriteRenderer akinLogo;

    /// <summary>
    /// Tutorial step animators by index: 0 on the category screen, 1 when the first rows appear, 2
    /// through ActivateTutorial3, 4 through ActivateTutorial5. Each step is closed with its finish
    /// trigger.
    /// </summary>
    public Animator[] tutorials;

    private DatabaseManager dm;
    private DragAndDropManager ddm;
    private ScrollScript ss;
    private PopupManager pm;

    /// <summary>
    /// Set to CONTEST when rows are built and to DICTIONARY when a round is scored.
    /// </summary>
    [HideInInspector]
    public ScreenMode screenMode;

    /// <summary>
    /// boxes and lastPositions are parallel lists. lastPositions[i] is the rest position of
    /// boxes[i], captured in Awake before the off-screen offset, and every category animation moves
    /// to or from it.
    /// </summary>
    private List<GameObject> boxes;
    private List<Vector3> lastPositions;

    /// <summary>
    /// Width scale of a full time bar, and of the level bar at level 1. Start computes it from the
    /// camera aspect.
    /// </summary>
    private float aspectFactor;
    /// <summary>
    /// Number of perfect rounds in a row at the current row count, persisted under
    /// currentCorrectCount.
    /// </summary>
    private int currentCorrectCount;

    private TextMesh trMesh;
    private TextMesh enMesh;

    private AudioSource[] audioSources;

    /// <summary>
    /// Words of the current round. Row i's left half and its stats update both refer to
    /// currentWords[i].
    /// </summary>
    private List<DatabaseManager.Word> currentWords;

    public PlatformNotifications platformNotifications;
    /// <summary>
    /// How many of the three startup requests parsed successfully; notifications are scheduled when
    /// it reaches 3.
    /// </summary>
    private int responseCount;
    private DateTime serverTime;
    private DateTime endTime;

    [HideInInspector]
    public bool tutorial;

    /// <summary>
    /// Caches sibling components, locks the header buttons and scrolling until ActivateCategories
    /// unlocks them, restores progress, and places the boxes off-screen.
    /// </summary>
    private void Awake()
    {
        dm = GetComponent<DatabaseManager>();
        ss = GetComponent<ScrollScript>();
        ddm = GetComponent<DragAndDropManager>();
        pm = GetComponent<PopupManager>();

        ss.enableScrolling = false;
        lbh.allowClick = false;

		soundBH.GetComponent<Collider2D>().enabled = false;
        ebh.GetComponent<Collider2D>().enabled = false;


        // The Tutorial key is written only in NextButtonClicked at the end of the tutorial. If it
        // is absent this is a first run: one row and a zero streak, and neither value is saved.
        if (PlayerPrefs.HasKey("Tutorial"))
        {
            tutorial = false;
            if (PlayerPrefs.HasKey("maxWordCount"))
            {
                maxWordRow = PlayerPrefs.GetInt("maxWordCount");
            }
            else
            {
                // A missing row count defaults to 2 and is saved at once, so later launches read
                // it back.
                maxWordRow = 2;
                PlayerPrefs.SetInt("maxWordCount", maxWordRow);
                PlayerPrefs.Save();
            }

            if (PlayerPrefs.HasKey("currentCorrectCount"))
            {
                currentCorrectCount = PlayerPrefs.GetInt("currentCorrectCount");
            }
            else
            {
                currentCorrectCount = 0;
                PlayerPrefs.SetInt("currentCorrectCount", currentCorrectCount);
                PlayerPrefs.Save();
            }
        }
        else
        {
            tutorial = true;
            maxWordRow = 1;
            currentCorrectCount = 0;
        }

        boxes = new List<GameObject>();
        lastPositions = new List<Vector3>();
        // Box order follows the child order of boxParent; MoveOutCategories picks each box's exit
        // side from its index in this list.
        foreach (Transform child in boxParent.transform)
        {
            boxes.Add(child.gameObject);
            lastPositions.Add(child.localPosition);

			// Each box starts 8 units away from its rest position, on the side named by its
			// animDirection, so MoveCategories can slide it in. Boxes with any other direction
			// stay in place.
			if (child.GetComponent<CategoryAnimationPrefs>().animDirection == AnimDirection.LEFT)
			{
	            child.transform.localPosition += new Vector3(-8, 0, 0);
			}
			else if (child.GetComponent<CategoryAnimationPrefs>().animDirection == AnimDirection.RIGHT)
			{
				child.transform.localPosition += new Vector3(8, 0, 0);
			}
			else if (child.GetComponent<CategoryAnimationPrefs>().animDirection == AnimDirection.BOTTOM)
            {
            	child.transform.localPosition += new Vector3(0, -8, 0);
            }

            // Box colliders stay off until MakeCategoryColorful enables them.
            child.GetComponent<Collider2D>().enabled = false;
        }

        // PlaySound indexes this array, so the order of the AudioSource components on this object
        // decides which clip each index plays.
        audioSources = GetComponents<AudioSource>();
    }

    /// <summary>
    /// Starts the three startup requests, then lays out the buttons, dictionary bars and time bar
    /// for the current screen width.
    /// </summary>
    private void Start()
    {
		// Registers push handling. Incoming messages only reach HandleNotification, which logs
		// them.
		OneSignal.Init ("YOUR_ONESIGNAL_APP_ID", "YOUR_GOOGLE_PROJECT_NUMBER", HandleNotification);

        responseCount = 0;
		// Flat key/value list for SendRequest: even indices are field names and odd indices are
		// their values.
		string[] fields = { "appToken", "YOUR_APP_TOKEN" };

        // The three requests run concurrently and may finish in any order. Each callback counts
        // itself only after its parse succeeds.
        StartCoroutine(SendRequest(ServerTimeResposne, "/game/time", null));
        StartCoroutine(SendRequest(YarismaTimeResponse, "/game/weekEndDate", null));
        StartCoroutine(SendRequest(PlatformBildirimResponse, "/game/platformBildirim", fields));

        // A quarter of the camera's visible width; used as the x position for the sound button on
        // the left and the exit button on the right.
        float buttonX = GetComponent<Camera>().aspect * GetComponent<Camera>().orthographicSize * 0.5f;
		soundBH.transform.position = new Vector3(-buttonX, soundBH.transform.position.y, soundBH.transform.position.z);
        ebh.transform.position = new Vector3(buttonX, ebh.transform.position.y, ebh.transform.position.z);

        // The middle bar's x scale becomes 10 per world unit of gap to the right bar. The icon
        // rect is centred in the icon bar's gap, and dictRect is stretched to 0.1 past the right
        // bar.
        float xDiff = dictRightBar.transform.position.x - dictMiddleBar.transform.position.x;
        dictMiddleBar.transform.localScale = new Vector3(xDiff * 10, dictMiddleBar.transform.localScale.y, dictMiddleBar.transform.localScale.z);
        xDiff = dictRightBarIcon.transform.position.x - dictMiddleBarIcon.transform.position.x;
        dictMiddleBarIcon.transform.localScale = new Vector3(xDiff * 10, dictMiddleBarIcon.transform.localScale.y, dictMiddleBarIcon.transform.localScale.z);
        dictRectIcon.transform.position = new Vector3(xDiff * 0.5f + dictMiddleBarIcon.transform.position.x, dictRectIcon.transform.position.y, dictRectIcon.transform.position.z);
        xDiff = dictRightBar.transform.position.x - dictRect.transform.position.x + 0.1f;
        dictRect.transform.localScale = new Vector3(xDiff * 10, dictRect.transform.localScale.y, dictRect.transform.localScale.z);

        // Rounded to a tenth: an aspect of 0.5625 gives RoundToInt(576) * 0.1 = 57.6.
        aspectFactor = Mathf.RoundToInt(Camera.main.aspect * 1024) * 0.1f;
        timeBarBottom.transform.localScale = new Vector3(aspectFactor, timeBarBottom.transform.localScale.y, timeBarBottom.transform.localScale.z);
        timeBarTop.transform.localScale = new Vector3(aspectFactor, timeBarTop.transform.localScale.y, timeBarTop.transform.localScale.z);
        timeBarMiddle.transform.localScale = new Vector3(aspectFactor, timeBarMiddle.transform.localScale.y, timeBarMiddle.transform.localScale.z);
        timeBarMiddle.GetComponent<SpriteRenderer>().color = timeBarStartColor;

        // These children must exist under dictWordsParent, because the typing coroutines write
        // into them.
        trMesh = dictWordsParent.transform.FindChild("TR").GetComponent<TextMesh>();
        enMesh = dictWordsParent.transform.FindChild("EN").GetComponent<TextMesh>();
    }

    static void HandleNotification (string message, Dictionary<string, object> additionalData, bool isActive) 
    {
        Debug.Log ("Push Message: " + message);
    }

    private void Update()
    {
    }

    /// <summary>
    /// Requests domainPrefix + requestPath, posting fields as a form when any are given. The
    /// response text goes to Method only when no error came back. On an error the callback is
    /// skipped, so a failed startup request keeps responseCount below 3.
    /// </summary>
    private IEnumerator SendRequest(MethodCaller Method, string requestPath, string[] fields)
    {
        WWW www;
        if (fields != null && fields.Length > 0)
        {
            WWWForm wForm = new WWWForm();
            // Steps by two, so fields must hold name/value pairs.
            for (int i = 0; i < fields.Length; i += 2)
            {
                wForm.AddField(fields[i], fields[i + 1]);
            }
            www = new WWW(domainPrefix + requestPath, wForm);
        }
        else
        {
            www = new WWW(domainPrefix + requestPath);
        }

        // Checks once per frame until the download finishes.
        while (!www.isDone)
        {
            yield return null;
        }

        if (string.IsNullOrEmpty(www.error))
        {
            Method(www.text);
        }
        else
        {
            Debug.Log("Tried to request -> " + requestPath);
            Debug.LogError(www.error);
        }

        // Dispose runs on both the success and the error path.
        www.Dispose();
    }

	/// <summary>
	/// Maps the reply into platformNotifications. A mapping exception is logged and not counted,
	/// which leaves notifications unscheduled.
	/// </summary>
	public void PlatformBildirimResponse (string text)
	{
		Debug.Log("Platform Bildirimleri: " + text);           
		try
		{
			platformNotifications = JsonMapper.ToObject<PlatformNotifications>(text);
			responseCount+=1;         
			CheckResponseCount();
		}
		catch (Exception e)
		{
			Debug.LogError("!Mapper Error!: " + e.Message);
		}
	}

    private void ServerTimeResposne(string text)
    {
        Debug.Log("Server Time: " + text);
		// Replies of 7 characters or fewer are ignored without a log. DateTime.Parse uses the
		// device's current culture, and text it rejects is logged and not counted.
		if(text != null && text.Length > 7)
		{
			try{
	            serverTime = DateTime.Parse(text);
				responseCount+=1;         
				CheckResponseCount();
			}
			catch(Exception e){
				Debug.LogError("SERVER TIME ERROR: " +  e.Message);
			}
		}
    }

    /// <summary>
    /// Handled like ServerTimeResposne; the parsed value is the end time the notifications are
    /// timed against.
    /// </summary>
    private void YarismaTimeResponse(string text)
    {
        Debug.Log("YarismaEnd Time: " + text);           
		if(text != null && text.Length > 7)
		{

			try{
				endTime = DateTime.Parse(text);
				responseCount+=1;         
				CheckResponseCount();
			}
			catch(Exception e){
				Debug.LogError("SERVER TIME ERROR: " +  e.Message);
			}
		}       
    }

    /// <summary>
    /// Called after each successful parse. Each request is sent once, so the count reaches 3 only
    /// when all three succeed, and SetLocalNotifications then runs once, on whichever reply parsed
    /// last.
    /// </summary>
    private void CheckResponseCount()
    {
        if(responseCount==3)
        {
            SetLocalNotifications();
        }
    }

    /// <summary>
    /// Schedules one notification per platformBildirim entry, timed from the remaining seconds
    /// until endTime as seen by the server clock. Entry i fires after remainingSeconds minus an
    /// offset; the offset starts at secDiff and shrinks by one day per entry.
    /// </summary>
    private void SetLocalNotifications()
    {
        AlarmReceiver alarmReceiver = Camera.main.GetComponent<AlarmReceiver>();
        alarmReceiver.Init();
        TimeSpan _diff = endTime.Subtract(serverTime);
        int remainingSeconds = (int)_diff.TotalSeconds;


        int secDiff = 559800;

        // Example: with remainingSeconds 600000, entry 0 fires in 600000 - 559800 = 40200 s and
        // entry 1 in 40200 + 86400 = 126600 s. An entry whose delay would be zero or negative is
        // skipped but still uses up its day. Both calls pass the entry index i and its
        // description.
        for(int i=0; i < platformNotifications.platformBildirim.Count; i++)
        {
            if(remainingSeconds - secDiff > 0)
            {
                alarmReceiver.SetNotifications(false, remainingSeconds-secDiff, "YDS Kelime", "Her gün bir yeni kelime!", platformNotifications.platformBildirim[i].description, i, 0);
                alarmReceiver.SetNotifications(true, remainingSeconds-secDiff, "YDS Kelime", "Her gün bir yeni kelime!", platformNotifications.platformBildirim[i].description, i, 0);
            }
            secDiff -= 24 * 3600;   
        } 
    }

    /// <summary>
    /// Resets progression to two rows and a zero streak and saves both. The Tutorial key is left
    /// alone.
    /// </summary>
    public void SetCache()
    {
        maxWordRow = 2;
        currentCorrectCount = 0;
        PlayerPrefs.SetInt("maxWordCount", maxWordRow);
        PlayerPrefs.SetInt("currentCorrectCount", currentCorrectCount);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Brings the category boxes back. Stopping by name ends every running MoveCategories instance
    /// before one is restarted per box. CancelInvoke keeps repeated calls from stacking
    /// ActivateCategories runs; the remaining one runs 2.5 s later. In the tutorial, scrolling and
    /// the parent collider stay off.
    /// </summary>
    public void GetCategoriesToScene()
    {
        StopCoroutine("MoveCategories");
        boxParent.SetActive(true);
        for (int i = 0; i < boxes.Count; i++)
        {
            StartCoroutine("MoveCategories", i);
        }

        CancelInvoke("ActivateCategories");
        Invoke("ActivateCategories", 2.5f);

        if(!tutorial)
        {
            ss.enableScrolling = true;
            boxParent.GetComponent<Collider2D>().enabled = true;
        }
    }

    /// <summary>
    /// _userLevel is a fraction: 0.375 shows 37 and fills the bar to 0.375 * aspectFactor.
    /// </summary>
    public void SetUserLevel(float _userLevel)
    {
        levelText.text = "Seviye " + ((int)(_userLevel * 100)).ToString();
        StopCoroutine("FillUserLevel");
        StartCoroutine("FillUserLevel", aspectFactor * _userLevel);
    }

    /// <summary>
    /// Waits a second, shows the level text, then grows the bar from zero to the target over about
    /// one second of smoothed frame time.
    /// </summary>
    private IEnumerator FillUserLevel(float _targetValue)
    {
        yield return new WaitForSeconds(1.0f);
        levelText.gameObject.SetActive(true);

        float timer = 0;
        while(timer < 1)
        {
            timer += Time.smoothDeltaTime * 1;
            timer = Mathf.Clamp01(timer);
            float currentValue = Mathf.Lerp(0, _targetValue, timer);
            levelBar.transform.localScale = new Vector3(currentValue, levelBar.transform.localScale.y, levelBar.transform.localScale.z);
            yield return null;
        }
        yield return null;
    }

    /// <summary>
    /// Staggers boxes by 0.2 s per index, then slides each one from its current spot to its rest
    /// position over about a quarter second (timer speed 4).
    /// </summary>
    private IEnumerator MoveCategories(int index)
    {
        yield return new WaitForSeconds(index * 0.2f);
        Vector3 startPos = boxes[index].transform.localPosition;

        float timer = 0;
        while (timer < 1)
        {
            timer += Time.smoothDeltaTime * 4;
            timer = Mathf.Clamp01(timer);
            boxes[index].transform.localPosition = Vector3.Lerp(startPos, lastPositions[index], easing.Evaluate(timer));
            yield return null;
        }
        yield return null;
    }

    /// <summary>
    /// Starts the progress animation for each category and, outside the tutorial, unlocks the logo,
    /// sound and exit buttons.
    /// </summary>
    private void ActivateCategories()
    {
        // With no stats, only Box1 is animated, at 0 percent. The other boxes are left as they
        // are, with colliders still off from Awake.
        if (dm.userStatsDB == null || dm.userStatsDB.userStats.Count == 0)
        {
            BoxInfo boxInfo = new BoxInfo();
            boxInfo.index = 0;
            boxInfo.name = "Box" + (boxInfo.index + 1);
            boxInfo.percent = 0;
            StartCoroutine("MakeCategoryColorful", boxInfo);
        }
        else
        {
            // Box i+1 shows category ctgOrder[i]. The loop runs over userStats.Count, so that many
            // boxes and ctgOrder entries must exist. A category without a completePercent entry
            // shows 0.
            for(int i = 0; i < dm.userStatsDB.userStats.Count; i++)
            {
                BoxInfo boxInfo = new BoxInfo();           
                boxInfo.index = i;
                boxInfo.name = "Box" + (boxInfo.index + 1);
                boxInfo.percent = (dm.userStatsDB.completePercent.ContainsKey(dm.ctgOrder[i])) ? dm.userStatsDB.completePercent[dm.ctgOrder[i]] : 0;
                Debug.Log("Ctg: " + dm.ctgOrder[i] + " Percent: " + boxInfo.percent);
                StartCoroutine("MakeCategoryColorful", boxInfo);
            }
        }

        if(tutorial)
        {
            tutorials[0].gameObject.SetActive(true);
        }
        else
        {
            lbh.allowClick = true;
			soundBH.GetComponent<Collider2D>().enabled = true;
		    ebh.GetComponent<Collider2D>().enabled = true;
        }
    }

    /// <summary>
    /// Waits 0.1 s per index, then makes the box clickable; in the tutorial only box 0 is
    /// clickable. It resets the progress bar to zero width and grows it to percent over one second,
    /// using the 0..1 fraction directly as the x scale.
    /// </summary>
    private IEnumerator MakeCategoryColorful(BoxInfo boxInfo)
    {
        yield return new WaitForSeconds(boxInfo.index * 0.1f);

        Transform boxChild = boxParent.transform.FindChild(boxInfo.name);
        if(tutorial)
        {
            if(boxInfo.index == 0)
            {
                boxChild.GetComponent<Collider2D>().enabled = true;
                boxChild.GetComponent<StartButtonHandler>().allowClick = true;
            }
            else
            {
                boxChild.GetComponent<Collider2D>().enabled = false;
            }
        }
        else
        {
            boxChild.GetComponent<Collider2D>().enabled = true;
            boxChild.GetComponent<StartButtonHandler>().allowClick = true;
        }

        Transform progressChild = boxChild.FindChild("ProgressParent/Progress");
        progressChild.localScale = new Vector3(0, progressChild.localScale.y, progressChild.localScale.z);
        if (boxInfo.percent > 0)
        {
            float timer = 0;
            while (timer < 1)
            {
                timer += Time.deltaTime;
                timer = Mathf.Clamp01(timer);
                progressChild.localScale = new Vector3(Mathf.Lerp(0, boxInfo.percent, easing.Evaluate(timer)), progressChild.localScale.y, progressChild.localScale.z);
                yield return null;
            }

            // Only exactly 1 counts as complete. The star then eases its scale from 2.5 to 1 over
            // half a second and reaches full alpha a quarter of the way in.
            if (boxInfo.percent == 1)
            {
                Transform starChild = boxChild.FindChild("Star");
                starChild.gameObject.SetActive(true);
                SpriteRenderer starSR = starChild.GetComponent<SpriteRenderer>();
                starSR.color = new Color(starSR.color.r, starSR.color.g, starSR.color.b, 0);

                timer = 0;
                while (timer < 1)
                {
                    timer += Time.deltaTime * 2;
                    timer = Mathf.Clamp01(timer);
                    starChild.localScale = Vector3.one * Mathf.Lerp(2.5f, 1f, starEasing.Evaluate(timer));
                    starSR.color = new Color(starSR.color.r, starSR.color.g, starSR.color.b, Mathf.Clamp01(timer * 4));
                    yield return null;
                }
            }
        }

        yield return null;
    }

    /// <summary>
    /// _ctgIndex picks the category from ctgOrder, and _boxObj supplies the header text with line
    /// breaks turned into spaces. completePercent must hold the chosen category, or the indexer
    /// throws. GetUserNotAnsweredWords refreshes the list that GetRandomWords then draws from.
    /// </summary>
    public void StartButtonClicked(int _ctgIndex = -1, GameObject _boxObj = null)
    {
        ss.isDragging = false;
        dm.currentCategoryID = dm.ctgOrder[_ctgIndex];
        categoryHeaderMesh.text = _boxObj.transform.FindChild("Header").GetComponent<TextMesh>().text.Replace("\n", " ");
        categoryPercentMesh.text = "%" + (dm.userStatsDB.completePercent[dm.currentCategoryID] * 100).ToString("F1");
        dm.GetUserNotAnsweredWords();

        PlaySound(1, 0.2f);

        ss.enableScrolling = false;

        if(tutorial)
        {
            tutorials[0].SetTrigger("finish");

            bbh.allowClick = false;
        }
        else
        {
            bbh.allowClick = true;
        }

        // All box coroutines are stopped by name before the exit moves start, so an unfinished
        // entry slide cannot keep moving a box that is leaving.
        StopCoroutine("MoveOutCategories");
        StopCoroutine("MoveCategories");
        for (int i = 0; i < boxes.Count; i++)
        {
            StartCoroutine("MoveOutCategories", i);
        }

        StopCoroutine("MoveOutHeaderFooter");
        // Menu bars start leaving after 0.5 s, and the contest bars start arriving after 1 s.
        StartCoroutine("MoveOutHeaderFooter", 0.5f);
        StopCoroutine("MoveInHeaderFooterContest");
        StartCoroutine("MoveInHeaderFooterContest", 1.0f);

        GetRandomWords();

        StopCoroutine("PlayLogoAnimation");
        StartCoroutine("PlayLogoAnimation", 0f);
    }

    /// <summary>
    /// After delay, raises the logo alpha from 0.1 to 1 over half a second, then lowers it back to
    /// 0.1 over one second.
    /// </summary>
    private IEnumerator PlayLogoAnimation(float delay)
    {
        yield return new WaitForSeconds(delay);

        float timer = 0;
        float currentAlpha;

        while(timer < 1)
        {
            timer += Time.deltaTime * 2;
            timer = Mathf.Clamp01(timer);
            currentAlpha = Mathf.Lerp(0.1f, 1.0f, timer);
            akinLogo.color = new Color(akinLogo.color.r, akinLogo.color.g, akinLogo.color.b, currentAlpha);
            yield return null;
        }
        yield return null;

        timer = 0;
        while(timer < 1)
        {
            timer += Time.deltaTime * 1;
            timer = Mathf.Clamp01(timer);
            currentAlpha = Mathf.Lerp(1.0f, 0.1f, timer);
            akinLogo.color = new Color(akinLogo.color.r, akinLogo.color.g, akinLogo.color.b, currentAlpha);
            yield return null;
        }
        yield return null;
    }

    private void GetRandomWords()
    {
        // Remove previous words
        foreach (Transform child in wordsParent.transform)
        {
            Destroy(child.gameObject);
        }

        // Find user not answered words
        if(dm.userNotAnswered.Count > maxWordRow)
        {
            currentWords = new List<DatabaseManager.Word>();
            List<DatabaseManager.Word> tempList = new List<DatabaseManager.Word>(dm.userNotAnswered);
            for(int i=0; i < maxWordRow; i++)
            {
                DatabaseManager.Word temp = tempList[Random.Range(0, tempList.Count)];
                currentWords.Add(temp);
                tempList.Remove(temp);
            }
            tempList.Clear();
        }
        else
        {
            currentWords = new List<DatabaseManager.Word>(dm.userNotAnswered);   
        }

        // Indices of currentWords not yet assigned to a right-hand slot. Drawing and removing one
        // per row gives the right column a random permutation.
        List<int> tempRandomList = new List<int>();
        for(int i=0; i < currentWords.Count; i++)
        {
            tempRandomList.Add(i);
        }

        StopCoroutine("WordsEnterScene");
        ddm.Init();
        wordsParent.SetActive(true);

        // Resets the dictionary panel before the round: click area off, icons opaque white again
        // after ActivateDictionary faded them, texts empty.
        dictRect.GetComponent<Collider2D>().enabled = false;
        dictMiddleBarIcon.GetComponent<SpriteRenderer>().color = Color.white;
        dictRightBarIcon.GetComponent<SpriteRenderer>().color = Color.white;
        dictLeftBarIcon.GetComponent<SpriteRenderer>().color = Color.white;
        dictRectIcon.GetComponent<SpriteRenderer>().color = Color.white;
        trMesh.text = string.Empty;
        enMesh.text = string.Empty;

        screenMode = ScreenMode.CONTEST;

        for (int i = 0; i < currentWords.Count; i++)
        {
            GameObject nw = Instantiate(wordsPrefab);
            nw.name = "Words" + i;
            nw.transform.parent = wordsParent.transform;

            // Centres the rows on wordsParent. With 3 rows and spacing 1, row 0 sits at +1, row 1
            // at 0 and row 2 at -1, each plus wordsParent's y.
            float yPos = (currentWords.Count - 1) * distanceBetweenRows * 0.5f - i * distanceBetweenRows + wordsParent.transform.position.y;
            nw.transform.localPosition += new Vector3(0, yPos, 0);
            
            Transform leftPart = nw.transform.FindChild("Word Left");
            Transform rightPart = nw.transform.FindChild("Word Right");
          
            // Both halves start 8 units off to the sides; WordsEnterScene slides them in to ±1.5.
            leftPart.transform.localPosition = new Vector3(-8f, 0, 0);
            rightPart.transform.localPosition = new Vector3(8f, 0, 0);
            
            Transform leftWordText = leftPart.FindChild("Text");
            Transform rightWordText = rightPart.FindChild("Text");
            leftWordText.GetComponent<TextMesh>().text = FormatWord(currentWords[i].en1, leftWordText.GetComponent<TextMesh>(), new CultureInfo("en-US"));

            // The right half of row i shows en2 and the number j+1 of a randomly drawn word j; the
            // left half shows en1 and i+1 of word i. UpdateUserStats counts a connected pair as
            // correct when both numbers match. Both number circles are hidden here.
            int randomIndex = Random.Range(0, tempRandomList.Count);
            rightWordText.GetComponent<TextMesh>().text = FormatWord(currentWords[tempRandomList[randomIndex]].en2, rightWordText.GetComponent<TextMesh>(), new CultureInfo("en-US"));

            Transform leftCircleNumber = leftPart.FindChild("Circle/Number");
            Transform rightCircleNumber = rightPart.FindChild("Circle/Number");
            leftCircleNumber.GetComponent<TextMesh>().text = (i+1).ToString();

            rightCircleNumber.GetComponent<TextMesh>().text = (tempRandomList[randomIndex]+1).ToString();
            tempRandomList.RemoveAt(randomIndex);
			leftCircleNumber.parent.gameObject.SetActive(false);
            rightCircleNumber.parent.gameObject.SetActive(false);

            // Rows are registered in the same order as currentWords, and UpdateUserStats pairs
            // rowInfos[i] with currentWords[i].
            ddm.AddRowInfo(leftPart, rightPart);

            StartCoroutine("WordsEnterScene", leftPart);
            StartCoroutine("WordsEnterScene", rightPart);
        }

        // In the tutorial the timer is not started, so the round ends only through the finish
        // button.
        StopCoroutine("StartContestTimer");
        if (!tutorial)
        {
            StartCoroutine("StartContestTimer");
        }
        else
        {
            tutorials[1].gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Keeps only the text before the first comma, trims spaces, lower-cases it and capitalises the
    /// first letter under cInfo, then wraps it. For example, "  apple, fruit" becomes "Apple".
    /// </summary>
    private string FormatWord(string _text, TextMesh tm, CultureInfo cInfo)
    {
        if (string.IsNullOrEmpty(_text))
            return string.Empty;
        
        string[] splittedText = _text.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
        string result = splittedText[0];
        result = result.Trim(new char[] { ' ' });
        result = result.ToLower(cInfo);
        result = result.Substring(0, 1).ToUpper(cInfo) + result.Substring(1);
        result = WrapText(result, tm);

        return result;
    }

    /// <summary>
    /// Picks a line limit and font size from the total length, then fills lines greedily word by
    /// word. "the quick brown fox jumps over" (30 chars) gets a limit of 21: "the quick brown fox"
    /// (19) fits, adding " jumps" would make 25, so "jumps over" starts a new line.
    /// </summary>
    private string WrapText(string _text, TextMesh _tm)
    {
        int limitChar;
        if (_text.Length <= 40)
        {
            limitChar = 21;
            _tm.fontSize = 43;
        }
        else if (_text.Length <= 60)
        {
            limitChar = 25;
            _tm.fontSize = 38;
        }
        else
        {
            limitChar = 30;
            _tm.fontSize = 30;
        }

        string result = string.Empty;
        string[] splittedText = _text.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
        result += splittedText[0];
        int resultLength = result.Length;
        for (int i = 1; i < splittedText.Length; i++)
        {
            // The +1 counts the joining space. A word longer than the limit is not broken; it sits
            // alone on its own line.
            if (resultLength + splittedText[i].Length + 1 > limitChar)
            {
                result += "\n" + splittedText[i];
                resultLength = splittedText[i].Length;
            }
            else
            {
                result += " " + splittedText[i];
                resultLength += splittedText[i].Length + 1;
            }
        }
        return result;
    }
    
    /// <summary>
    /// Round length is contestTimerArray[rows - 1], and factor turns remaining seconds into bar
    /// width so the bar ends at zero. With 30 s and aspectFactor 57.6, factor is 1.92; at 15 s left
    /// the bar is 28.8 wide and its colour halfway to the end colour. Counting starts 1.5 s in,
    /// with sound 4.
    /// </summary>
    private IEnumerator StartContestTimer()
    {
        Debug.Log("Timer starts from " + contestTimerArray[currentWords.Count - 1]);
        float currentTime = contestTimerArray[currentWords.Count - 1];
        float factor = aspectFactor / currentTime;
        SpriteRenderer _sr = timeBarMiddle.GetComponent<SpriteRenderer>();
        _sr.color = timeBarStartColor;
        timeBarMiddle.transform.localScale = new Vector3(aspectFactor, timeBarMiddle.transform.localScale.y, timeBarMiddle.transform.localScale.z);
        
        yield return new WaitForSeconds(1.5f);
        PlaySound(4, 0);
        
        while (currentTime > 0)
        {
            currentTime -= Time.smoothDeltaTime;
            currentTime = Mathf.Clamp(currentTime, 0, contestTimerArray[currentWords.Count - 1]);
            timeBarMiddle.transform.localScale = new Vector3(currentTime * factor, timeBarMiddle.transform.localScale.y, timeBarMiddle.transform.localScale.z);
            _sr.color = Color.Lerp(timeBarStartColor, timeBarEndColor, 1 - currentTime / contestTimerArray[currentWords.Count - 1]);
            yield return null;
        }

        // The finish button is locked before a timed-out round is scored; SaveUserStatsRoutie
        // unlocks it again outside the tutorial.
        fbh.allowClick = false;
        FinishButtonClicked();

        yield return null;
    }

    /// <summary>
    /// After 0.5 s, slides a word half from its off-screen x to 1.5 on its own side (left when its
    /// name contains "Left"). The collider stays off while the half moves. The landed world
    /// position then goes to SetInitPos, and the collider is enabled.
    /// </summary>
    private IEnumerator WordsEnterScene(Transform wordTransform)
    {
        yield return new WaitForSeconds(0.5f);
        wordTransform.GetComponent<Collider2D>().enabled = false;

        int sign = wordTransform.name.Contains("Left") ? -1 : 1;
        float startX = wordTransform.localPosition.x;
        float targetX = 1.5f * sign;
        float timer = 0;

        while (timer < 1)
        {
            timer += Time.smoothDeltaTime * 2;
            timer = Mathf.Clamp01(timer);

            float currentPos = Mathf.Lerp(startX, targetX, wordsEnterEasing.Evaluate(timer));
            wordTransform.localPosition = new Vector3(currentPos, wordTransform.localPosition.y, wordTransform.localPosition.z);
            yield return null;
        }

        wordTransform.GetComponent<DragAndDropPrefs>().SetInitPos(wordTransform.transform.position);
        wordTransform.GetComponent<Collider2D>().enabled = true;
        yield return null;
    }

    /// <summary>
    /// Returns from a round to the categories. Every word collider is disabled, inactive ones
    /// included, before the rows slide out. The contest bars are swapped for the menu bars, and
    /// each box is put back at its off-screen start with progress and star cleared, so
    /// GetCategoriesToScene, invoked 1.5 s later, replays the entry.
    /// </summary>
    public void BackButtonClicked()
    {
        PlaySound(2, 0.2f);

        boxParent.transform.localPosition = new Vector3(0, 3f, 0);
        StopCoroutine("StartContestTimer");
        StopCoroutine("MoveOutWords");
        Collider2D[] wordColliders = wordsParent.GetComponentsInChildren<Collider2D>(true);
        foreach (Collider2D col in wordColliders)
        {
            col.enabled = false;
        }
        foreach (Transform child in wordsParent.transform)
        {
            StartCoroutine("MoveOutWords", child);
        }
        StartCoroutine("MoveOutHeaderFooterContest", 0.0f);
        StartCoroutine("MoveInHeaderFooter", 1.0f);

        for (int i = 0; i < boxes.Count; i++)
        {
			if (boxes[i].GetComponent<CategoryAnimationPrefs>().animDirection == AnimDirection.LEFT)
			{
          	   boxes[i].transform.localPosition = new Vector3(-8f, 0, 0) + lastPositions[i];
			}
			else if (boxes[i].GetComponent<CategoryAnimationPrefs>().animDirection == AnimDirection.RIGHT)
			{
               boxes[i].transform.localPosition = new Vector3(8f, 0, 0) + lastPositions[i];
			}
			else if (boxes[i].GetComponent<CategoryAnimationPrefs>().animDirection == AnimDirection.BOTTOM)
            {
            	boxes[i].transform.localPosition = new Vector3(0, -8, 0) + lastPositions[i];
            }

            Transform progressChild = boxes[i].transform.FindChild("ProgressParent/Progress");
            progressChild.localScale = new Vector3(0, progressChild.localScale.y, progressChild.localScale.z);
            boxes[i].transform.FindChild("Star").gameObject.SetActive(false);

            SpriteRenderer sr = boxes[i].GetComponent<SpriteRenderer>();
            Material mat = sr.material;
            mat.SetFloat("_EffectAmount", 0.625f);
        }

        CancelInvoke("GetCategoriesToScene");
        Invoke("GetCategoriesToScene", 1.5f);

        StopCoroutine("PlayLogoAnimation");
        StartCoroutine("PlayLogoAnimation", 0.5f);

        dm.CheckGameCompleted();
    }

    /// <summary>
    /// After 0.5 s, slides a whole row to x 8 over about half a second, then destroys it.
    /// </summary>
    private IEnumerator MoveOutWords(Transform _word)
    {
        yield return new WaitForSeconds(0.5f);

        Vector3 _pos = _word.localPosition;
        float timer = 0f;
        float targetPosX;
        while(timer < 1)
        {
            timer += Time.smoothDeltaTime * 2.0f;
            timer = Mathf.Clamp01(timer);
            targetPosX = Mathf.Lerp(_pos.x, 8, timer);
            _word.transform.localPosition = new Vector3(targetPosX, _word.localPosition.y, _word.localPosition.z);
        yield return null;
        }
        Destroy(_word.gameObject);
        yield return null;
    }

    /// <summary>
    /// Exit side comes from the index in groups of three: indices 0-2 and 6-8 move 8 units right,
    /// 3-5 move 8 left. The move starts from lastPositions, not the current spot. Each finished
    /// instance disables boxParent's collider; GetCategoriesToScene enables it again.
    /// </summary>
    private IEnumerator MoveOutCategories(int index)
    {
        bool isLeft = ((index / 3) % 2 == 0);
        Vector3 targetPos = boxes[index].transform.localPosition + (isLeft ? new Vector3(8f, 0, 0) : new Vector3(-8, 0, 0));
        float timer = 0;
        while (timer < 1)
        {
            timer += Time.smoothDeltaTime * 2;
            timer = Mathf.Clamp01(timer);
            boxes[index].transform.localPosition = Vector3.Lerp(lastPositions[index], targetPos, easingOut.Evaluate(timer));
            yield return null;
        }
        boxParent.GetComponent<Collider2D>().enabled = false;
        yield return null;
    }

    /// <summary>
    /// Snapshots positions when the move begins, then lifts header elements by 3 and lowers footer
    /// elements by 3 over about one second.
    /// </summary>
    private IEnumerator MoveOutHeaderFooter(float delay)
    {
        yield return new WaitForSeconds(delay);

        Vector3[] initPosesHeader = new Vector3[headerElements.Length];
        for (int i = 0; i < initPosesHeader.Length; i++)
        {
            initPosesHeader[i] = headerElements[i].transform.localPosition;
        }
        Vector3[] initPosesFooter = new Vector3[footerElements.Length];
        for (int i = 0; i < initPosesFooter.Length; i++)
        {
            initPosesFooter[i] = footerElements[i].transform.localPosition;
        }

        float timer = 0;
        while (timer < 1)
        {
            timer += Time.smoothDeltaTime * 1;
            timer = Mathf.Clamp01(timer);

            for (int i = 0; i < initPosesHeader.Length; i++)
            {
                headerElements[i].transform.localPosition = Vector3.Lerp(initPosesHeader[i], initPosesHeader[i] + new Vector3(0f, 3f, 0f), easing.Evaluate(timer));
            }
            for (int i = 0; i < initPosesFooter.Length; i++)
            {
                footerElements[i].transform.localPosition = Vector3.Lerp(initPosesFooter[i], initPosesFooter[i] + new Vector3(0f, -3f, 0f), easing.Evaluate(timer));
            }
            yield return null;
        }
        yield return null;
    }

    /// <summary>
    /// Brings the menu bars to their rest positions: header at x and y 0, footer at y -0.02, z
    /// kept. The logo, sound and exit buttons stay locked until one second after the bars arrive.
    /// </summary>
    private IEnumerator MoveInHeaderFooter(float delay)
    {
        yield return new WaitForSeconds(delay);

        Vector3[] initPosesHeader = new Vector3[headerElements.Length];
        for (int i = 0; i < initPosesHeader.Length; i++)
        {
            initPosesHeader[i] = headerElements[i].transform.localPosition;
        }
        Vector3[] initPosesFooter = new Vector3[footerElements.Length];
        for (int i = 0; i < initPosesFooter.Length; i++)
        {
            initPosesFooter[i] = footerElements[i].transform.localPosition;
        }
        lbh.allowClick = false;
		soundBH.GetComponent<Collider2D>().enabled = false;
        ebh.GetComponent<Collider2D>().enabled = false;

        float timer = 0;
        while (timer < 1)
        {
            timer += Time.smoothDeltaTime * 1;
            timer = Mathf.Clamp01(timer);

            for (int i = 0; i < initPosesHeader.Length; i++)
            {
                headerElements[i].transform.localPosition = Vector3.Lerp(initPosesHeader[i], new Vector3(0, 0, initPosesHeader[i].z), easing.Evaluate(timer));
            }
            for (int i = 0; i < initPosesFooter.Length; i++)
            {
                footerElements[i].transform.localPosition = Vector3.Lerp(initPosesFooter[i], new Vector3(0, -0.02f, initPosesFooter[i].z), easing.Evaluate(timer));
            }
            yield return null;
        }
        yield return new WaitForSeconds(1.0f);
        lbh.allowClick = true;
		soundBH.GetComponent<Collider2D>().enabled = true;
        ebh.GetComponent<Collider2D>().enabled = true;
        yield return null;
    }

    /// <summary>
    /// Contest bars slide to the same rest positions, and the finish button shows sprite 0. At the
    /// end the button becomes clickable, except in the tutorial, where ActivateTutorial3 unlocks
    /// it.
    /// </summary>
    private IEnumerator MoveInHeaderFooterContest(float delay)
    {
        yield return new WaitForSeconds(delay);

        Vector3[] initPosesHeader = new Vector3[headerElementsContest.Length];
        for (int i = 0; i < initPosesHeader.Length; i++)
        {
            initPosesHeader[i] = headerElementsContest[i].transform.localPosition;
        }
        Vector3[] initPosesFooter = new Vector3[footerElementsContest.Length];
        for (int i = 0; i < initPosesFooter.Length; i++)
        {
            initPosesFooter[i] = footerElementsContest[i].transform.localPosition;
        }

        fbh.GetComponent<SpriteRenderer>().sprite = finishNextSprites[0];

        float timer = 0;
        while (timer < 1)
        {
            timer += Time.smoothDeltaTime * 1;
            timer = Mathf.Clamp01(timer);

            for (int i = 0; i < initPosesHeader.Length; i++)
            {
                headerElementsContest[i].transform.localPosition = Vector3.Lerp(initPosesHeader[i], new Vector3(0, 0, initPosesHeader[i].z), easing.Evaluate(timer));
            }
            for (int i = 0; i < initPosesFooter.Length; i++)
            {
                footerElementsContest[i].transform.localPosition = Vector3.Lerp(initPosesFooter[i], new Vector3(0, -0.02f, initPosesFooter[i].z), easing.Evaluate(timer));
            }
            yield return null;
        }
        if (tutorial)
        {
        }
        else
        {
            fbh.allowClick = true;
        }
        yield return null;
    }

    /// <summary>
    /// Locks the finish button before the delay, then moves the contest bars out by 3 units up and
    /// down.
    /// </summary>
    private IEnumerator MoveOutHeaderFooterContest(float delay)
    {
        fbh.allowClick = false;
        yield return new WaitForSeconds(delay);

        Vector3[] initPosesHeader = new Vector3[headerElementsContest.Length];
        for (int i = 0; i < initPosesHeader.Length; i++)
        {
            initPosesHeader[i] = headerElementsContest[i].transform.localPosition;
        }
        Vector3[] initPosesFooter = new Vector3[footerElementsContest.Length];
        for (int i = 0; i < initPosesFooter.Length; i++)
        {
            initPosesFooter[i] = footerElementsContest[i].transform.localPosition;
        }

        fbh.GetComponent<SpriteRenderer>().sprite = finishNextSprites[0];

        float timer = 0;
        while (timer < 1)
        {
            timer += Time.smoothDeltaTime * 1;
            timer = Mathf.Clamp01(timer);

            for (int i = 0; i < initPosesHeader.Length; i++)
            {
                headerElementsContest[i].transform.localPosition = Vector3.Lerp(initPosesHeader[i], initPosesHeader[i] + new Vector3(0f, 3f, 0f), easing.Evaluate(timer));
            }
            for (int i = 0; i < initPosesFooter.Length; i++)
            {
                footerElementsContest[i].transform.localPosition = Vector3.Lerp(initPosesFooter[i], initPosesFooter[i] + new Vector3(0f, -3f, 0f), easing.Evaluate(timer));
            }
            yield return null;
        }
        yield return null;
    }

    /// <summary>
    /// Stops the timer so it cannot end the round a second time, and restarts scoring by name so
    /// only one run is active.
    /// </summary>
    public void FinishButtonClicked()
    {
        StopCoroutine("StartContestTimer");
        StopCoroutine("SaveUserStatsRoutie");
        StartCoroutine("SaveUserStatsRoutie");
    }

    /// <summary>
    /// On the first Next after the tutorial, sets the Tutorial key so later launches skip the
    /// tutorial, and starts progression at two rows. It then recomputes percentages and the
    /// unanswered list. If the game is completed it returns to the categories; otherwise it starts
    /// another round in the same category.
    /// </summary>
    public void NextButtonClicked()
    {
        PlaySound(3, 0.3f);

        if(tutorial)
        {
            tutorials[4].SetTrigger("finish");
            tutorial = false;
            PlayerPrefs.SetInt("Tutorial", 1);

            maxWordRow = 2;
            PlayerPrefs.SetInt("maxWordCount", maxWordRow);
            currentCorrectCount = 0;
            PlayerPrefs.SetInt("currentCorrectCount", currentCorrectCount);
            PlayerPrefs.Save();

            bbh.allowClick = true;
        }

        // Stops typing so old text cannot keep writing into the meshes that GetRandomWords
        // empties.
        StopCoroutine("TypeAnimationEN");
        StopCoroutine("TypeAnimationTR");

        dm.CalculateCategoryPercentages();
        dm.GetUserNotAnsweredWords();

        if(dm.gameCompleted)
        {
            BackButtonClicked();
        }
        else
        {
            GetRandomWords();

            fbh.allowClick = true;
            fbh.GetComponent<SpriteRenderer>().sprite = finishNextSprites[0];

            StopCoroutine("ActivateDictionary");
            dictRect.GetComponent<Collider2D>().enabled = false;
        }
    }

    public void DeactivateButtons()
    {
        fbh.Deactivate();
        bbh.Deactivate();
        foreach (GameObject box in boxes)
        {
            box.GetComponent<StartButtonHandler>().Deavtivate();
        }
    }

    /// <summary>
    /// Scores the round. Any word still being dragged is dropped before scoring. Stats are updated
    /// and saved, the category's new percent is shown, and the finish button gets sprite 1; it is
    /// clickable only outside the tutorial. Results are then shown and the dictionary fade starts.
    /// </summary>
    private IEnumerator SaveUserStatsRoutie()
    {
        screenMode = ScreenMode.DICTIONARY;
        ddm.DropCurrentObj();

        if(tutorial)
        {
            tutorials[2].SetTrigger("finish");
        }

        UpdateUserStats();
        dm.SaveUserStats();

        float _percent = dm.CalculateCurrentCategoryPercentage();
        categoryPercentMesh.text = "%" + (_percent * 100).ToString("F1");

        fbh.GetComponent<SpriteRenderer>().sprite = finishNextSprites[1];
        if (!tutorial)
        {
            fbh.allowClick = true;
        }
        ddm.ShowResult();

        StartCoroutine("ActivateDictionary");

        yield return null;
    }

    private void UpdateUserStats()
    {
        // Find the ordering situations

        int[] results = new int[ddm.rowInfos.Count];

        // Result codes per row: 0 means not connected, 1 means connected to the half with the same
        // circle number, 2 means connected to another half.
        for (int i = 0; i < ddm.rowInfos.Count; i++)
        {
            if (ddm.rowInfos[i].isConnected)
            {
                string leftText = ddm.rowInfos[i].leftHandSide.transform.FindChild("Circle/Number").GetComponent<TextMesh>().text;
                string rightText = ddm.rowInfos[i].rightHandSide.transform.FindChild("Circle/Number").GetComponent<TextMesh>().text;
                if (leftText.Equals(rightText))
                {
                    results[i] = 1;
                }
                else
                {
                    results[i] = 2;
                }
            }
            else
            {
                results[i] = 0;
            }
        }

        int correctCount = 0;
        for (int i = 0; i < results.Length; i++)
        {
            if (results[i] == 1)
            {
                correctCount++;
            }
        }

        // Sound 5 marks a perfect round. A round with zero rows also counts as perfect, since 0
        // equals 0.
        if(correctCount == results.Length)
        {
            PlaySound(5, 0);
        }

        // Each perfect round adds to the streak, and a streak equal to the row count adds a row
        // and restarts the streak. Any other round resets the streak, including one with
        // unconnected rows. With 2 rows, two perfect rounds in a row make later rounds use 3.
        // Nothing changes in the tutorial or at maxWordRowCap.
        if(maxWordRow != maxWordRowCap && !tutorial)
        {
            if (correctCount == results.Length)
            {
                currentCorrectCount++;
                PlayerPrefs.SetInt("currentCorrectCount", currentCorrectCount);
                if (currentCorrectCount == maxWordRow)
                {
                    currentCorrectCount = 0;
                    maxWordRow++;
                    PlayerPrefs.SetInt("currentCorrectCount", currentCorrectCount);
                    PlayerPrefs.SetInt("maxWordCount", maxWordRow);
                }
                PlayerPrefs.Save();
            }
            else
            {
                currentCorrectCount = 0;
                PlayerPrefs.SetInt("currentCorrectCount", currentCorrectCount);
                PlayerPrefs.Save();
            }
        }

        // A missing stats store is created from ctgOrder, and a category without a list gets an
        // empty one, before the per-word updates.
        if(dm.userStatsDB == null)
        {
            dm.userStatsDB = new DatabaseManager.UserStatsDB(dm.ctgOrder);
        }

        if (!dm.userStatsDB.userStats.ContainsKey(dm.currentCategoryID))
        {
            dm.userStatsDB.userStats[dm.currentCategoryID] = new List<DatabaseManager.UserStat>();
        }

        // For an existing entry, a correct row raises correct and current, a wrong row raises
        // wrong and sets current to 0, and an unconnected row leaves it unchanged. A word without
        // an entry gets one seeded from its result, all zeros when unconnected.
        for (int i = 0; i < ddm.rowInfos.Count; i++)
        {
            bool isFound = false;
            foreach (DatabaseManager.UserStat us in dm.userStatsDB.userStats[dm.currentCategoryID])
            {
                if (us.id.Equals(currentWords[i].id))
                {
                    isFound = true;
                    if (results[i] == 1)
                    {
                        us.correct++;
                        us.current++;
                    }
                    else if (results[i] == 2)
                    {
                        us.current = 0;
                        us.wrong++;
                    }
                    break;
                }
            }

            if(!isFound)
            {
                DatabaseManager.UserStat newUs = new DatabaseManager.UserStat();
                newUs.id = currentWords[i].id;
    
                if(results[i] == 0)
                {
                    newUs.correct = 0;
                    newUs.wrong = 0;
                    newUs.current = 0;
                }
                else if(results[i] == 1)
                {
                    newUs.correct = 1;
                    newUs.wrong = 0;
                    newUs.current = 1;
                }
                else if(results[i] == 2)
                {
                    newUs.correct = 0;
                    newUs.wrong = 1;
                    newUs.current = 0;
                }
                dm.userStatsDB.userStats[dm.currentCategoryID].Add(newUs);
            }
        }

        dm.CalculateCategoryPercentages();
    }

    /// <summary>
    /// Fades the four icon sprites from opaque to transparent over one second, then enables
    /// dictRect's collider. GetRandomWords restores the icons and disables the collider again.
    /// </summary>
    private IEnumerator ActivateDictionary()
    {
        SpriteRenderer[] srs = new SpriteRenderer[4];
        srs[0] = dictMiddleBarIcon.GetComponent<SpriteRenderer>();
        srs[1] = dictRightBarIcon.GetComponent<SpriteRenderer>();
        srs[2] = dictLeftBarIcon.GetComponent<SpriteRenderer>();
        srs[3] = dictRectIcon.GetComponent<SpriteRenderer>();

        float startAlpha = 1;
        float timer = 0;
        while (timer < 1)
        {
            timer += Time.deltaTime * 1;
            timer = Mathf.Clamp01(timer);

            float currentAlpha = Mathf.Lerp(startAlpha, 0, timer);
            foreach (SpriteRenderer sr in srs)
            {
                sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, currentAlpha);
            }
            yield return null;
        }

        dictRect.GetComponent<Collider2D>().enabled = true;
        yield return null;
    }

    /// <summary>
    /// text is a circle number, so "3" selects currentWords[2]. The English line shows en2 for a
    /// right-hand word and en1 for a left-hand one, with the first letter upper-cased under en-US.
    /// The Turkish line always shows tr1, capitalised under tr-TR, where a leading i becomes İ.
    /// </summary>
    public void ShowTextInDictionary(string text, bool isRightHandSide)
    {
        int rowIndex = int.Parse(text) - 1;
        if(isRightHandSide)
        {
            // Both typing coroutines stop before either restarts, so a quick second tap replaces
            // the text rather than running two typings together.
            StopCoroutine("TypeAnimationEN");
            StopCoroutine("TypeAnimationTR");
            StartCoroutine("TypeAnimationEN", currentWords[rowIndex].en2.Substring(0, 1).ToUpper(new CultureInfo("en-US")) + currentWords[rowIndex].en2.Substring(1));
        }
        else
        {
            StopCoroutine("TypeAnimationEN");
            StopCoroutine("TypeAnimationTR");
            StartCoroutine("TypeAnimationEN", currentWords[rowIndex].en1.Substring(0, 1).ToUpper(new CultureInfo("en-US")) + currentWords[rowIndex].en1.Substring(1));
        }
        StartCoroutine("TypeAnimationTR", currentWords[rowIndex].tr1.Substring(0, 1).ToUpper(new CultureInfo("tr-TR")) + currentWords[rowIndex].tr1.Substring(1));
    }

    /// <summary>
    /// Fits the text to dictMiddleBar's x scale, which Start set. Text no longer than that scale
    /// uses size 40. Longer text uses 35 and is wrapped word by word once it exceeds 1.15 times the
    /// scale. With scale 20: up to 20 chars stay at 40, 21-23 chars use 35 on one line, and longer
    /// text wraps at 23 per line. It then reveals one character every 0.05 s.
    /// </summary>
    private IEnumerator TypeAnimationTR(string text)
    {
        if(text.Length <= (int)dictMiddleBar.transform.localScale.x)
        {
            trMesh.fontSize = 40;
        }
        else
        {
            trMesh.fontSize = 35;
            int maxCharCount = (int)(dictMiddleBar.transform.localScale.x * 1.15f);
            if (text.Length > maxCharCount)
            {
                string[] _splitted = text.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                string finalText = _splitted[0];
                int charCount = finalText.Length;
                for (int _i = 1; _i < _splitted.Length; _i++)
                {
                    if ((charCount + _splitted[_i].Length + 1) > maxCharCount)
                    {
                        finalText += "\n" + _splitted[_i];
                        charCount = _splitted[_i].Length;
                    }
                    else
                    {
                        finalText += " " + _splitted[_i];
                        charCount += _splitted[_i].Length + 1;
                    }
                }
                text = finalText;
            }
        }

        int count = 0;
        while (count < text.Length)
        {
            trMesh.text = text.Substring(0, (count + 1));
            count++;
            yield return new WaitForSeconds(0.05f);
        }
        yield return null;
    }

    /// <summary>
    /// Same fitting and typing as TypeAnimationTR, written into the English mesh.
    /// </summary>
    private IEnumerator TypeAnimationEN(string text)
    {
        if(text.Length <= (int)dictMiddleBar.transform.localScale.x)
        {
            enMesh.fontSize = 40;
        }
        else
        {
            enMesh.fontSize = 35;   
            int maxCharCount = (int)(dictMiddleBar.transform.localScale.x * 1.15f);
            if (text.Length > maxCharCount)
            {
                string[] _splitted = text.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                string finalText = _splitted[0];
                int charCount = finalText.Length;
                for (int _i = 1; _i < _splitted.Length; _i++)
                {
                    if ((charCount + _splitted[_i].Length + 1) > maxCharCount)
                    {
                        finalText += "\n" + _splitted[_i];
                        charCount = _splitted[_i].Length;
                    }
                    else
                    {
                        finalText += " " + _splitted[_i];
                        charCount += _splitted[_i].Length + 1;
                    }
                }
                text = finalText;
            }
        }

        int count = 0;
        while (count < text.Length)
        {
            enMesh.text = text.Substring(0, (count + 1));
            count++;
            yield return new WaitForSeconds(0.05f);
        }
        yield return null;
    }

    /// <summary>
    /// Bundles MakeCategoryColorful's arguments in one value, because a coroutine started by name
    /// takes a single argument.
    /// </summary>
    private struct BoxInfo
    {
        public int index;
        public string name;
        public float percent;
    }

    /// <summary>
    /// Plays audioSources[_index] after _delay seconds through a coroutine. Indices used here: 1
    /// start, 2 back, 3 next, 4 timer start, 5 perfect round.
    /// </summary>
    public void PlaySound(int _index, float _delay = 0)
    {
        SoundInfo si = new SoundInfo();
        si.index = _index;
        si.delay = _delay;
        StartCoroutine("PlaySoundRotine", si);
    }

    /// <summary>
    /// Bundles PlaySoundRotine's arguments in one value for the single-argument StartCoroutine by
    /// name.
    /// </summary>
    private struct SoundInfo
    {
        public int index;
        public float delay;
    }

    private IEnumerator PlaySoundRotine(SoundInfo _si)
    {
        yield return new WaitForSeconds(_si.delay);
        audioSources[_si.index].Play();
        yield return null;
    }

    /// <summary>
    /// Shows tutorial step 2 and unlocks the finish button, which MoveInHeaderFooterContest leaves
    /// locked during the tutorial.
    /// </summary>
    public void ActivateTutorial3()
    {
        tutorials[2].gameObject.SetActive(true);
        fbh.allowClick = true;
    }

    /// <summary>
    /// Shows tutorial step 4 and unlocks the button, which SaveUserStatsRoutie leaves locked during
    /// the tutorial; NextButtonClicked later closes this step.
    /// </summary>
    public void ActivateTutorial5()
    {
        tutorials[4].gameObject.SetActive(true);
        fbh.allowClick = true;
    }
}
