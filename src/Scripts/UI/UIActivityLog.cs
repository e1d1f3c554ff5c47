/*
 * Keeps a short list of coloured on-screen messages. AddLog appends them through the static
 * instance set in Awake. Each frame, timers count down, expired or surplus entries are dropped,
 * and the rest are rendered as rich text.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class UIActivityLog : MonoBehaviour
{
    public TMP_Text UIText;
    public float TimeUntilLogDissapears = 5;
    public int LogLimit = 5;

    List<ActivityLog> logs = new List<ActivityLog>();
    public class ActivityLog
    {
        public string text;
        public Color color;
        public float timer;
    }

    public static UIActivityLog instance;
    private void Awake()
    {
        instance = this;
    }

    public static void AddLog(string text, Color color)
    {
        ActivityLog newLog = new ActivityLog();
        newLog.text = text;
        newLog.color = color;
        newLog.timer = instance.TimeUntilLogDissapears;

        if (instance.logs.Count > 0)
        {
            // A message identical in text and colour to the newest entry is dropped.
            if (instance.logs[instance.logs.Count - 1].text == text && instance.logs[instance.logs.Count - 1].color == color)
                return;
        }

        instance.logs.Add(newLog);
    }

    private void Update()
    {
        UpdateLogTimer();
        UpdateLogText();
    }

    void UpdateLogTimer()
    {
        for (int i = 0; i < logs.Count;)
        {
            // Entries at indexes below Count minus LogLimit are the oldest. Count shrinks with
            // each removal, so 7 logs with a limit of 5 lose index 0 twice and keep 5.
            if (logs[i].timer <= 0 || i < logs.Count - LogLimit)
            {
                logs.RemoveAt(i);
            }
            else
            {
                logs[i].timer -= Time.deltaTime;
                i++;
            }
        }
    }

    void UpdateLogText()
    {
        string displayText = "";
        for (int i = 0; i < logs.Count; i++)
        {
            displayText += "\n<color=#" + ColorUtility.ToHtmlStringRGB(logs[i].color) + ">" + logs[i].text + "</color>";
        }

        UIText.text = displayText;
    }
}
