// Stand-in for the MediaPlayerCtrl video plug-in (Easy Movie Texture): a video device that keeps its state and draws nothing.
public class MediaPlayerCtrl : UnityEngine.MonoBehaviour
{
    public enum MEDIAPLAYER_STATE { NOT_READY, READY, END, PLAYING, PAUSED, STOPPED, ERROR }

    public string m_strFileName;
    public bool m_bAutoPlay = true;
    MEDIAPLAYER_STATE state = MEDIAPLAYER_STATE.NOT_READY;

    void Start()
    {
        if (!string.IsNullOrEmpty(m_strFileName)) Load(m_strFileName);
    }

    // A loaded video is ready at once; with auto play on, it starts on the next frame.
    void Update()
    {
        if (state == MEDIAPLAYER_STATE.READY && m_bAutoPlay) Play();
    }

    public MEDIAPLAYER_STATE GetCurrentState() { return state; }

    public void Load(string strFileName)
    {
        m_strFileName = strFileName;
        state = MEDIAPLAYER_STATE.READY;
    }

    public void Play()
    {
        if (state != MEDIAPLAYER_STATE.NOT_READY && state != MEDIAPLAYER_STATE.ERROR) state = MEDIAPLAYER_STATE.PLAYING;
    }

    public void Pause()
    {
        if (state == MEDIAPLAYER_STATE.PLAYING) state = MEDIAPLAYER_STATE.PAUSED;
    }
}
