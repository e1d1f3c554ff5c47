/*
 * Holds the local user's name and colour, loaded from PlayerPrefs at startup and saved back on
 * each change.
 */
using System.Text;
using UnityEngine;

[System.Serializable]
public class UserData
{
    public string name;
    public Color color;
}

public static class User
{
    public static UserData data { get; private set; }

    [RuntimeInitializeOnLoadMethod]
    static void LoadUserData()
    {
        // Without a PlayerData entry, the default uses the PlayerName entry or a random
        // seven-digit name with a space, which is not validated here.
        data = JsonUtility.FromJson<UserData>(PlayerPrefs.GetString("PlayerData", JsonUtility.ToJson(new UserData
        {
            name = PlayerPrefs.GetString("PlayerName", $"Player {Random.Range(1000000, 9999999)}"),
            color = Color.white
        })));
    }

    public static string ValidateName(string input)
    {
        StringBuilder result = new StringBuilder();
        // Only the first 24 characters are examined, keeping digits, ASCII letters, '.' and '_'.
        // For example, 'Bob Smith!' becomes 'BobSmith'.
        for (int i = 0; i < Mathf.Clamp(input.Length, 0, 24); i++)
        {
            var ch = input[i];
            if ((ch >= '0' && ch <= '9') || (ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z') || ch == '.' || ch == '_')
                result.Append(ch);
        }
        return result.ToString();
    }

    public static void ChangeData(UserData newData)
    {
        newData.name = ValidateName(newData.name);
        data = newData;
        PlayerPrefs.SetString("PlayerData", JsonUtility.ToJson(data));
        PlayerPrefs.Save();
    }
}
