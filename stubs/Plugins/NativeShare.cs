// Stand-in for the NativeShare plugin (global NativeShare): a share prints what it would hand
// to the system's share sheet.
using UnityEngine;

public static class NativeShare
{
    public static void Share(string body, string filePath, string url, string subject, string mimeType, bool chooser, string chooserText)
    {
        Debug.Log("NativeShare: " + mimeType + " subject \"" + subject + "\" body \"" + body + "\" url " + url
            + (filePath == null ? "" : " file " + filePath) + (chooser ? " chooser \"" + chooserText + "\"" : ""));
    }
}
