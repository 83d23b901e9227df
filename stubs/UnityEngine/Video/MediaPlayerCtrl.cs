// Stand-in for the MediaPlayerCtrl video plug-in: a video device that keeps its state and draws nothing.
public class MediaPlayerCtrl : UnityEngine.MonoBehaviour { }
