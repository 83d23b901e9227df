/*
 * Plays background music on one dedicated AudioSource and sound effects through a pool of
 * AudioSources, all on one object kept across scene loads; clips are loaded from Resources under
 * Audio/. playSound only queues a request, and Update takes one request per frame, frees sources
 * that have finished and starts the sound on a free or new source. The music and effect on/off
 * flags live in PlayerPrefs and are seeded as enabled on first run.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Runtime;

public class SoundManager : MonoBehaviour
{
    public static SoundManager instance = null;               //Allows other scripts to call functions from SoundManager.
    public float lowPitchRange = 0.95f;
    public float highPitchRange = 1.05f;

    private List<AudioSource> efxSources = null;
    private AudioSource musicSource = null;
    private List<string> soundQueue = null;

    public bool musicEnable
    {
        set
        {
            PlayerPrefs.SetString(AppConfig.SETTING_MUSIC, value.ToString());
            if (null != musicSource)
            {
                if (value)
                {
                    musicSource.Play();
                }
                else
                {
                    musicSource.Pause();
                }
            }
        }

        get
        {
            // The flag is stored as the text of a bool and read back through toBool.
            return PlayerPrefs.GetString(AppConfig.SETTING_MUSIC).toBool();
        }
    }

    public bool efxEnable
    {
        set
        {
            PlayerPrefs.SetString(AppConfig.SETTING_SOUND, value.ToString());
            // Turning effects off stops every source, frees its clip and drops queued requests;
            // turning them on only affects later playSound calls.
            if(!value)
            {
                efxSources.ForEach((source) =>
                {
                    source.Stop();
                    source.clip = null;
                });

                soundQueue.Clear();
            }
        }

        get
        {
            return PlayerPrefs.GetString(AppConfig.SETTING_SOUND).toBool();
        }
    }

    void Awake()
    {
        //Check if instance already exists
        if (instance == null)
        {

            //if not, set instance to this
            instance = this;

            efxSources = new List<AudioSource>();

            soundQueue = new List<string>();

            // Both flags are seeded together, keyed on whether the music flag exists.
            if (!PlayerPrefs.HasKey(AppConfig.SETTING_MUSIC))
            {
                PlayerPrefs.SetString(AppConfig.SETTING_MUSIC, true.ToString());
                PlayerPrefs.SetString(AppConfig.SETTING_SOUND, true.ToString());
            }
        }

        //If instance already exists and it's not this:
        else if (instance != this)
        {

            //Then destroy this. This enforces our singleton pattern, meaning there can only ever be one instance of a SoundManager.
            Destroy(gameObject);
        }

        //Set SoundManager to DontDestroyOnLoad so that it won't be destroyed when reloading our scene.
        DontDestroyOnLoad(this);
    }

    private AudioSource findReadyAudioSource()
    {
        foreach (var item in efxSources)
        {
            // A source counts as free only when it is stopped and has no clip; Update clears the
            // clips of stopped sources so they qualify.
            if(!item.isPlaying && null == item.clip)
            {
                return item;
            }
        }
        return null;
    }

    void Update()
    {
        // The cleanup runs only when something is queued, and at most one sound starts per frame.
        if (soundQueue.Count <= 0)
        {
            return;
        }
        
        efxSources.ForEach((source) =>
        {
            if (!source.isPlaying)
            {
                source.clip = null;
            }
        });

        //play one
        string sound = soundQueue[0];
        soundQueue.RemoveAt(0);

        // Entries have the form flag|name, e.g. 1|hit: the first character gives the loop flag and
        // the name starts at index 2.
        bool loop = sound.Substring(0, 1).toBool();
        sound = sound.Substring(2, sound.Length - 2);

        AudioClip clip = loadAudioClip(sound);
        if (null != clip)
        {
            AudioSource efxSource = findReadyAudioSource();
            // The pool grows when every source is busy and never shrinks.
            if (null == efxSource)
            {
                efxSource = gameObject.AddComponent<AudioSource>();
                efxSources.Add(efxSource);
            }
            
            efxSource.loop = loop;
            efxSource.name = sound;
            efxSource.clip = clip;
            efxSource.Play();
        }
    }

    public void playMusic(string musicFileName, bool loop = true) //gobal use, music
    {
        if (null == musicFileName || string.Empty == musicFileName)
        {
            return;
        }

        if (null == musicSource)
        {
            musicSource = gameObject.AddComponent<AudioSource>();
        }
        else
        {
            // Asking for the track that is already loaded returns without restarting it.
            if(musicSource.name == musicFileName)
                return;
        }

        musicSource.Stop();

        AudioClip clip = loadAudioClip(musicFileName);
        if (null != clip)
        {
            musicSource.name = musicFileName;
            musicSource.clip = clip;
            musicSource.loop = loop;

            // When music is disabled, the clip stays loaded but paused, so enabling music later
            // through musicEnable plays it.
            if (musicEnable)
            {
                musicSource.Play();
            }
            else
            {
                musicSource.Pause();
            }
        }
    }

    List<int> findTheSoundAtQueue(string sound)
    {
        List<int> index = new List<int>();
        for(int i = 0; i < soundQueue.Count; i++)
        {
            // Compares the name after the two-character flag prefix, so both looped and unlooped
            // requests match.
            if(soundQueue[i].Substring(2, soundQueue[i].Length - 2) == sound)
            {
                index.Add(i);
            }
        }
        return index;
    }

    public void stopSound(string sound)
    {
        var indexes = findTheSoundAtQueue(sound);
        // Removing from the highest index down keeps the remaining indexes valid, e.g. indexes 1
        // and 3 are removed as 3 and then 1.
        indexes.Reverse();
        indexes.ForEach((index) =>
        {
            soundQueue.RemoveAt(index);
        });        

        foreach (var item in efxSources)
        {
            if (null != item && null != item.clip)
            {
                // Playing sources are matched by their clip's asset name.
                if (item.clip.name == sound)
                {
                    if (item.isPlaying)
                    {
                        item.Stop();
                    }
                    item.clip = null;
                }
            }
        }
    }

    public void playSound(string sound, bool loop = false) //game use
    {
        // Requests are dropped rather than queued while effects are disabled or the name is empty.
        if (!efxEnable || null == sound || string.Empty == sound)
        {
            return;
        }

        sound = ((loop) ? "1|" : "0|") + sound;

        soundQueue.Add(sound);
    }

    private AudioClip loadAudioClip(string fileName)
    {
        string path = "Audio/" + fileName;
        return Resources.Load(path, typeof(AudioClip)) as AudioClip;
    }
}
