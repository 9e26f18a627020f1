/*
 * Fills a scrolling UI text with random chat lines. initDataMessages loads the selected language's
 * main JSON and, if present, a level-specific JSON. showNewMessage picks a random username and
 * appends either a general line or a level achievement line. General lines come from pools
 * unlocked by infection state and upgrade levels. The text is trimmed to its last 1000 characters,
 * the scroll snaps near the bottom on the next Update, and an unread marker shows while the chat
 * panel is hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Models;

/// <summary>
/// Shape of the main chat JSON read by JsonUtility; field names must match the JSON keys.
/// </summary>
[Serializable]
public class ChatMainData
{
    public string[] justTalk;
    public string[] usernames;

    public string[] startInfecting;

    /// <summary>
    /// Lines unlocked by upgrade level: level n of spam, theft or control adds arrays 1 through n.
    /// </summary>
    public string[] spam1, spam2, spam3;
    public string[] thief1, thief2, thief3;
    public string[] control1, control2, control3;
}

/// <summary>
/// Level-specific JSON; only achivements is read here.
/// </summary>
[Serializable]
public class ChatSpecialData
{
    public string[] special;
    public string[] achivements;
}

public class Chat: MonoBehaviour
{
    public GameObject scrollRect;
    private ChatMainData mainData;
    private ChatSpecialData specialData;
    private bool isInit;
    ScrollRect scrollComp;
    Text textComp;
    /// <summary>
    /// Set by showNewMessage and handled in the next Update, after the text has changed.
    /// </summary>
    bool forceUpdateScroll;

    public Image notReadImage;
    public Animator chatAnimator;

    // Use this for initialization
    void Start()
    {
        scrollComp = scrollRect.GetComponent<ScrollRect>();
        textComp = GetComponent<Text>();
    }

    public void changeScroll()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if ( forceUpdateScroll == true)
        {
            // Normalized position 0 is the bottom; 0.05 scrolls almost all the way down.
            scrollComp.verticalNormalizedPosition = 0.05f;
            forceUpdateScroll = false;
        }
    }

    public void showSpecialMessage()
    {
    }

    public void showNewMessage()
    {
        // Nothing is shown until initDataMessages has loaded the data.
        if (isInit == false)
        {
            return;
        }

        int userIndex = UnityEngine.Random.Range(0, mainData.usernames.Length);
        string username = mainData.usernames[userIndex];

        // Without level data every roll gives a simple message. With it, rand 81..99 (19 of 100
        // values) gives an achievement.
        int percent = 100;
        if (specialData != null)
        {
            percent = 80;
        }

        int rand = UnityEngine.Random.Range(0, 100);
        bool isAchivement = rand > percent;

        if (isAchivement)
        {
            showAchivementMessage(username);
        }
        else
        {
            showSimpleMessage(username);
        }

        // Keeps only the last 1000 characters, then cuts to the first color tag so the kept text
        // starts at a message header.
        if (GetComponent<Text>().text.Length > 1000)
        {
            string subString = GetComponent<Text>().text.Substring(GetComponent<Text>().text.Length - 1000);
            GetComponent<Text>().text = clearStringFromInvalidTags(subString);
        }

        forceUpdateScroll = true;

        // The unread marker shows while the chat panel's animator is not in the showing state.
        notReadImage.enabled = !chatAnimator.GetBool("isShowingChat");
    }

    public void initDataMessages(string chapterId, string levelId)
    {
        TextAsset targetFile = Resources.Load<TextAsset>("Localization/Chat/" + LocalizationManager.SharedManager.selectedLanguage + "/main");
        mainData = JsonUtility.FromJson<ChatMainData>(targetFile.text);

        // The level file sits under the language, chapter and level folders. When it is absent,
        // specialData stays null and no achievement lines appear.
        targetFile = Resources.Load<TextAsset>("Localization/Chat/" + LocalizationManager.SharedManager.selectedLanguage + "/" + chapterId + "/" + levelId);
        if (targetFile != null)
        {
            specialData = JsonUtility.FromJson<ChatSpecialData>(targetFile.text);
        }

        isInit = true;
    }

    string clearStringFromInvalidTags(string str)
    {
        // Drops everything before the first color tag, i.e. the partial message left by the cut.
        int index = str.IndexOf("<color");

        return str.Substring(index);
    }

    void showSimpleMessage(string login)
    {
        string[] possibleMesseges = availableMessages();

        int index = UnityEngine.Random.Range(0, possibleMesseges.Length);
        string message = possibleMesseges[index];
        // Lines containing a {0} placeholder get the current virus name.
        if (message.Contains("{0}") == true)
        {
            message = string.Format(message, Level.CurrentLevel.virus.name);
        }

        Text text = GetComponent<Text>();
        string current = text.text;
        // Each message is a colored username, a colon, the text and a newline.
        text.text = current + "<color=#53DDEFFF>" + login + ":</color> " + message + "\n";
    }

    string[] availableMessages()
    {
        List<string> messages = new List<string>();

        messages.AddRange(mainData.justTalk);

        // Infection lines join once any window or phone is infected.
        if (Level.CurrentLevel.infectedWindows > 0 || Level.CurrentLevel.infectedPhones > 0)
        {
            messages.AddRange(mainData.startInfecting);
        }

        List<string[]> arrays = new List<string[]> { mainData.control1, mainData.control2, mainData.control3 };
        // Control level 2 adds control1 and control2; level 0 adds none.
        for (int i = 1; i <= Level.CurrentLevel.virus.profit.control.currentLevel; i++)
        {
            messages.AddRange(arrays[i - 1]);
        }

        arrays = new List<string[]> { mainData.spam1, mainData.spam2, mainData.spam3 };
        for (int i = 1; i <= Level.CurrentLevel.virus.profit.spam.currentLevel; i++)
        {
            messages.AddRange(arrays[i - 1]);
        }

        arrays = new List<string[]> { mainData.thief1, mainData.thief2, mainData.thief3 };
        for (int i = 1; i <= Level.CurrentLevel.virus.profit.theft.currentLevel; i++)
        {
            messages.AddRange(arrays[i - 1]);
        }

        return messages.ToArray();
    }

    void showAchivementMessage(string login)
    {
        int index = UnityEngine.Random.Range(0, specialData.achivements.Length);
        string message = specialData.achivements[index];

        Text text = GetComponent<Text>();
        string current = text.text;
        text.text = current + "<color=#53DDEFFF>" + login + ":</color> " + message + "\n";
    }
}
