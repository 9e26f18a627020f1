// Stand-in for the local notifications plugin (global LocalNotification): registering a
// repeating notification prints it; nothing is ever delivered.
using System;
using UnityEngine;

public static class LocalNotification
{
    // A button of a notification; the game passes none.
    public class Action
    {
    }

    // Answers the id the notification was registered under.
    public static int SendRepeatingNotification(int id, TimeSpan delay, TimeSpan timeout, string title, string message, Color32 bgColor,
        bool sound, bool vibrate, bool lights, string bigIcon, string soundName, string channel, params Action[] actions)
    {
        Debug.Log("LocalNotification " + id + ": \"" + title + "\" \"" + message + "\" after " + delay + ", every " + timeout
            + " on channel " + channel + (sound ? ", sound " + (soundName ?? "default") : "") + (vibrate ? ", vibrate" : "") + (lights ? ", lights" : "")
            + (string.IsNullOrEmpty(bigIcon) ? "" : ", icon " + bigIcon) + ", colour " + bgColor.r + "," + bgColor.g + "," + bgColor.b + "," + bgColor.a
            + ", " + (actions == null ? 0 : actions.Length) + " actions");
        return id;
    }
}
