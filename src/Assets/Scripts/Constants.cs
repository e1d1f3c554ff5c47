/*
 * Shared values for the server list and thumbnails. The list address comes from an environment
 * variable and falls back to a built-in default.
 */
using UnityEngine;

public static class Constants {
    public static string SERVER_LIST_ADDRESS => System.Environment.GetEnvironmentVariable("SERVER_LIST_ADDRESS") ?? "http://203.0.113.10:8889";
    public static string SERVER_LIST_POST_ADDRESS => SERVER_LIST_ADDRESS + "/list";
    public const string SERVER_LIST_COMMKEY = "YOUR_LIST_SERVER_COMM_KEY";
    public const int SERVER_THUMBNAIL_SIZE = 64;
    public static string SERVER_THUMBNAIL_PATH {
        get { return Application.dataPath + "/thumb.png"; }
    }
}
