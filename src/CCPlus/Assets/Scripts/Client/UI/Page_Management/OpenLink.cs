using UnityEngine;

/// <summary>
/// Wired to UI events; the URL goes to Application.OpenURL unchanged.
/// </summary>
public class OpenLink : MonoBehaviour
{
    /// <summary>
    /// Opens the given URL.
    /// </summary>
    /// <param name="url"></param>
    public void Open(string url)
        => Application.OpenURL(url);

}
