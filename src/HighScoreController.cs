/*
 * Counts a run's score for the object it sits on and defines the binary layout of the local score
 * file. Leaving a trigger tagged Finish moves the state from prepare to straight, and leaving it
 * again moves straight or turn to finish. While straight or turn, the score rises one point per
 * second. In finish, Save appends a named entry and FinishScene is loaded. HighScoreData.WriteList
 * and ReadList share one layout: an int32 count, then a length-prefixed string and an int32 score
 * for each entry.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using UnityEngine.SceneManagement;

public class HighScoreController : MonoBehaviour
{
    private enum PlayerState
    {
        prepare, straight, turn, finish
    }

    PlayerState currentPlayerState;

    int playerScore;
    private string playerName;
    float scoreTimer;

    // Use this for initialization
    void Start ()
    {
        currentPlayerState = PlayerState.prepare;
        playerName = "Alex";
    }

    void updateScore()
    {
        // At most one point is added per frame and the leftover fraction carries over, so 1.3
        // seconds gives a point and keeps 0.3.
        scoreTimer += Time.deltaTime;
        if (scoreTimer >= 1)
        {
            scoreTimer -= 1;
            playerScore += 1;
            print(playerScore);
        }
    }
	
	// Update is called once per frame
	void Update () {
		switch (currentPlayerState)
        {
            case PlayerState.straight:
                updateScore();
                break;
            case PlayerState.turn:
                updateScore();
                break;
            case PlayerState.finish:
                Save();
                SceneManager.LoadScene("FinishScene");
                break;
        }
	}

    void OnTriggerExit(Collider other)
    {
        if (other.tag == "Finish")
        {
            switch (currentPlayerState)
            {
                // The first exit starts scoring; any later exit ends it, and exits in finish
                // change nothing.
                case PlayerState.prepare:
                    currentPlayerState = PlayerState.straight;
                    break;
                case PlayerState.straight:
                    currentPlayerState = PlayerState.finish;
                    break;
                case PlayerState.turn:
                    currentPlayerState = PlayerState.finish;
                    break;
            }
        }
    }

    public void Save()
    {
        string savePath = Application.persistentDataPath + "/localHighscore.dat";
        print(savePath);
        if (File.Exists(savePath))
        {
            print("Loading the File");
            FileStream file = File.Open(savePath, FileMode.Open);
            List<HighScoreData> l;
            try
            {
                // The whole list is read and the file closed before File.Create truncates it, so
                // reading and rewriting never overlap.
                l = HighScoreData.ReadList(file);
            }
            finally
            {
                file.Close();
            }
            // Entries are appended unsorted; FinishScreenController sorts them when it loads.
            l.Add(new HighScoreData(playerName, playerScore));

            file = File.Create(savePath);
            HighScoreData.WriteList(file, l);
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

    public void Load()
    {
        string savePath = Application.persistentDataPath + "/localHighscore.dat";
        // Load File
        if (File.Exists(savePath))
        {
            FileStream file = File.Open(savePath, FileMode.Open);
            try
            {
                List<HighScoreData> l = HighScoreData.ReadList(file);
                print(l.Count);
            }
            finally
            {
                file.Close();
            }
        }
    }
}

[Serializable]
class HighScoreData
{
    public string name;
    public int score;

    public HighScoreData(string aName, int aScore)
    {
        name = aName;
        score = aScore;
    }

    public static void WriteList(Stream stream, List<HighScoreData> list)
    {
        BinaryWriter writer = new BinaryWriter(stream);
        writer.Write(list.Count);
        foreach (HighScoreData data in list)
        {
            // A null name is written as empty text, so ReadList returns an empty string rather
            // than null.
            writer.Write(data.name ?? string.Empty);
            writer.Write(data.score);
        }
        // The writer is not disposed, so the stream stays open for the caller to close.
        writer.Flush();
    }

    public static List<HighScoreData> ReadList(Stream stream)
    {
        BinaryReader reader = new BinaryReader(stream);
        int count = reader.ReadInt32();
        List<HighScoreData> list = new List<HighScoreData>();
        for (int i = 0; i < count; i++)
        {
            string entryName = reader.ReadString();
            int entryScore = reader.ReadInt32();
            list.Add(new HighScoreData(entryName, entryScore));
        }
        return list;
    }
}
