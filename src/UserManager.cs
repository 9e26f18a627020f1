/*
 * Stores the player's User with BinaryFormatter in two files under persistentDataPath, one for the
 * user and one for the level in progress. The single instance is created on first use. Its
 * constructor loads the saved user, or creates a new one with the first level of the first chapter
 * opened and saves it at once. saveCurrentUser writes both files, or removes the level file when
 * no level is in progress. loadUser rebuilds lastLevelData from the level file only when the user
 * file could be read.
 */
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;
using Config;
using System.IO;
using Models;

public class UserManager
{
    /// <summary>
    /// The paths begin with a slash because they are appended directly to persistentDataPath.
    /// </summary>
    private const string pathToUserFile = "/user.hack";
    private const string pathToLevelFile = "/level.hack";

    public User currentUser;
    public PassedLevelData lastPassedLevelData;

    private static UserManager sharedManager;

    public static UserManager SharedManager
    {
        get
        {
            if (sharedManager == null)
            {
                sharedManager = new UserManager();
            }
            return sharedManager;
        }
    }

    public UserManager()
    {
        // A null result means there was no user file or it could not be read, and both cases start
        // a fresh user.
        var _user = loadUser();
        if (_user == null)
        {
            currentUser = new User();
            currentUser.addOpenLevel(new OpenLevelData(ChapterConfig.SharedConfig.chapters[0].id, ChapterConfig.SharedConfig.chapters[0].levels[0].id));
            saveCurrentUser();
        }
        else
        {
            currentUser = _user;
        }
    }

    public void saveCurrentUser()
    {
        BinaryFormatter bf = new BinaryFormatter();
        // File.Create overwrites any earlier save.
        FileStream file = File.Create(Application.persistentDataPath + pathToUserFile);
        bf.Serialize(file, currentUser);
        file.Close();

        // With no level in progress the level file is removed, so the next load restores none.
        if (currentUser.lastLevelData != null)
        {
            file = File.Create(Application.persistentDataPath + pathToLevelFile);
            bf.Serialize(file, currentUser.lastLevelData);
            file.Close();
        }
        else
        {
            File.Delete(Application.persistentDataPath + pathToLevelFile);
        }
    }

    User loadUser()
    {
        User resultUser = null;
        if (File.Exists(Application.persistentDataPath + pathToUserFile))
        {
            BinaryFormatter bf = new BinaryFormatter();
            FileStream file = File.Open(Application.persistentDataPath + pathToUserFile, FileMode.Open);
            try
            {
                resultUser = (User)bf.Deserialize(file);
            }
            catch
            {
                Debug.Log("user serialization bug");
            }
            file.Close();
            // An unreadable save is kept aside, since the new user made instead is saved over it.
            if (resultUser == null)
            {
                // The third argument lets an existing .bak file be overwritten.
                File.Copy(Application.persistentDataPath + pathToUserFile, Application.persistentDataPath + pathToUserFile + ".bak", true);
            }
        }

        // The level file is read only together with a loaded user, since the level is attached to
        // that user.
        if (File.Exists(Application.persistentDataPath + pathToLevelFile) && resultUser != null)
        {
            BinaryFormatter bf = new BinaryFormatter();
            FileStream file = File.Open(Application.persistentDataPath + pathToLevelFile, FileMode.Open);
            Models.Level lastLevel = null;
            try
            {
                lastLevel = (Models.Level)bf.Deserialize(file);
            }
            catch
            {
                // An unreadable level file is deleted so later loads do not fail on it again, and
                // lastLevelData is then set to null.
                Debug.Log("level serialization bug");
                file.Close();
                File.Delete(Application.persistentDataPath + pathToLevelFile);
            }
            file.Close();
            resultUser.lastLevelData = lastLevel;
        }

        return resultUser;
    }
}
