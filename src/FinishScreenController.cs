/*
 * Shows the run's score, its place among locally saved scores and the death count, then takes the
 * player's name and saves it. Load reads and sorts the score file, and Start builds the rank text
 * and begins loading the menu scene with activation held back. In Update, Enter starts a fade and
 * a three-second countdown and any other key cancels it. When the countdown ends, addToSave writes
 * the file and the menu scene is allowed to activate.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using UnityEngine.SceneManagement;


public class FinishScreenController : MonoBehaviour {

    private string playerName;
    
    [SerializeField]
    private Text highscoreText;
    [SerializeField]
    private Text instructionText;
    [SerializeField]
    private Text rankInfoText;
    private float flashTimer;

    [SerializeField]
    private Text analyticsText;

    private int playerScore;
    private bool textFading;
    private bool textShowing;

    AsyncOperation loadTrackScene;
    private List<HighScoreData> sortedHighScore;
    private string savePath;

    [SerializeField]
    private InputField playerInput;


    void Awake()
    {
        savePath = Application.persistentDataPath + "/localHighscore.dat";
    }

    // Use this for initialization
    void Start () {
        Load();
        initAnalytics();
        
        playerScore = PlayerStats.Score;
        highscoreText.text = "Your Score\n" + playerScore.ToString();
        instructionText.text = "When Ready\nPress Enter";
        textFading = false;
        textShowing = false;

        loadTrackScene = SceneManager.LoadSceneAsync(PlayerStats.MenuSceneName);
        loadTrackScene.allowSceneActivation = false;

        // Finding the player's place among the sorted file scores
        int playerIndex = sortedHighScore.FindLastIndex(x => x.score >= playerScore) + 1;
        string outputText = string.Empty;

        // playerIndex counts saved entries scoring at least the player, so ties rank above. With
        // scores 50, 40, 40, 30 and a score of 40 it is 3: entries above are listed as 0, 1 and 2,
        // the player as 3, and entries below from 4, up to four each side. An empty list gives 0
        // and no other lines.
        int highCap = 4;
        int highLimit = Mathf.Min(playerIndex, highCap);

        int lowCap = 4;
        int lowLimit = Mathf.Min(sortedHighScore.Count-playerIndex, lowCap);

        for (int i = highLimit; i > 0; i--)
        {
            outputText += (playerIndex - i) + ". " + getFormatedInfo(sortedHighScore[playerIndex - i]);
        }
        outputText += "\n" + playerIndex + ". You: " + playerScore + "\n\n";
        for (int i = 0; i < lowLimit; i++)
        {
            outputText += (playerIndex + 1 + i) + ". " + getFormatedInfo(sortedHighScore[playerIndex + i]);
        }

        rankInfoText.text = outputText;

        print("All Entries");
        // For Debug
        int count = 0;
        foreach (HighScoreData data in sortedHighScore)
        {
            print(count + ". " + data.name + ": " + data.score);
            count++;
        }
        
	}

    string getFormatedInfo(HighScoreData data)
    {
        return data.name + ": " + data.score + "\n";
    }
	
	// Update is called once per frame
	void Update () {
        // Focus is forced back to the name field every frame and its text copied, so typed keys
        // always land there.
        playerInput.Select();
        playerInput.ActivateInputField();
        playerName = playerInput.text;

        if (textFading)
        {
            // flashTimer moves ten units a second: the fade from 1 to 0 takes 0.1 s, then the
            // countdown shows 3, shows 2 at 10 (one second) and 1 at 20, and the save runs at 30.
            flashTimer -= Time.deltaTime * 10;
            instructionText.canvasRenderer.SetAlpha(flashTimer);
            if (flashTimer <= 0f)
            {
                textFading = false;
                textShowing = true;
                gotItMessage(3);
            }
        }
        else if (textShowing)
        {
            flashTimer += Time.deltaTime * 10;
            instructionText.canvasRenderer.SetAlpha(flashTimer);
            if (flashTimer >= 10)
            {
                gotItMessage(2);
            }
            if (flashTimer >= 20)
            {
                gotItMessage(1);
            }
            // The save is written once; the scene may take several frames to switch after this.
            if (flashTimer >= 30 && !loadTrackScene.allowSceneActivation)
            {
                addToSave();
                loadTrackScene.allowSceneActivation = true;
            }
            // Any key but Return cancels the countdown and asks again; Return is checked below
            // every frame, so pressing it restarts the fade.
            if (Input.anyKey && !Input.GetKey(KeyCode.Return))
            {
                flashTimer = 1;
                textFading = false;
                textShowing = false;
                instructionText.text = "So What's Your Name Again?";
            }
        }
        if (Input.GetKeyDown(KeyCode.Return))
        {
            textFading = true;
            flashTimer = 1;
        }
	}

    void initAnalytics()
    {
        analyticsText.text = "Deaths: " + PlayerStats.DeathCount;
    }

    /// <summary>
    /// This exact name makes addToSave delete the score file instead of adding an entry.
    /// </summary>
    bool clearHighScoreCheck()
    {
        if (playerName == "Clearhighscore")
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Update re-reads the field each frame, so the placeholder lasts only until the next frame;
    /// each use runs this check first.
    /// </summary>
    void playerNameUnknownCheck()
    {
        if (playerName == string.Empty)
        {
            playerName = "Unkown";
        }
    }

    void gotItMessage(int restartCountDown)
    {
        playerNameUnknownCheck();
        instructionText.text = "Got It " + playerName + "!\nRestart in " + restartCountDown;
    }

    void addToSave()
    {
        playerNameUnknownCheck();
        if (clearHighScoreCheck())
        {
            if (File.Exists(savePath))
            {
                File.Delete(savePath);
            }
        }
        else
        {
            if (File.Exists(savePath))
            {
                // The new entry joins the list read in Start, and the whole list is rewritten over
                // the old file.
                sortedHighScore.Add(new HighScoreData(playerName, playerScore));
                sortedHighScore.Sort((x, y) => x.score != y.score ? y.score.CompareTo(x.score) : string.Compare(x.name, y.name, StringComparison.OrdinalIgnoreCase));

                FileStream file = File.Create(savePath);

                HighScoreData.WriteList(file, sortedHighScore);
                file.Close();
            }
            else
            {
                FileStream file = File.Create(savePath);
                List<HighScoreData> l = new List<HighScoreData>();
                l.Add(new HighScoreData(playerName, playerScore));
                HighScoreData.WriteList(file, l);
                file.Close();
            }
        }
    }

    void Load()
    {
        // Load File
        if (File.Exists(savePath))
        {
            FileStream file = File.Open(savePath, FileMode.Open);
            try
            {
                sortedHighScore = HighScoreData.ReadList(file);
                // Sorts by score descending and ties by name ignoring case: (Bo, 40), (al, 40),
                // (Cy, 50) becomes Cy, al, Bo.
                sortedHighScore.Sort((x,y) => x.score != y.score ? y.score.CompareTo(x.score) : string.Compare(x.name, y.name, StringComparison.OrdinalIgnoreCase));
            }
            finally
            {
                // The file is closed even when reading throws.
                file.Close();
            }
        }
        else
        {
            sortedHighScore = new List<HighScoreData>();
        }
    }
}
