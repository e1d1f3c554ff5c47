/*
 * Plays the songs array in a repeating cycle through one AudioSource that persists across scene
 * loads. Awake keeps only the first instance, Start and Update do nothing further when no graphics
 * device name is reported, and the object removes itself once a server is active.
 */
using Mirror;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class MusicController : MonoBehaviour
{
    public static MusicController instance;

    AudioSource source;
    public AudioClip[] songs;
    int songIndex = 0;

    private void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
    }

    private void Start()
    {
        if (SystemInfo.graphicsDeviceName == null)
        {
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);
        source = GetComponent<AudioSource>();
    }
    private void Update()
    {
        if (SystemInfo.graphicsDeviceName == null)
            return;
        
        if (NetworkServer.active) Destroy(gameObject);
        if (!source.isPlaying)
        {
            source.clip = songs[songIndex];
            source.Play();
            // After the last clip the index wraps to 0, so three songs play 0, 1, 2, 0, and so on.
            if (songIndex == songs.Length - 1)
                songIndex = 0;
            else
                songIndex++;
        }
    }
}
