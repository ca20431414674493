// Stand-in for the game's Talker class (the host game's assembly, not available here): only its message type, which chat lines carry.
using UnityEngine;

public class Talker : MonoBehaviour
{
    public enum Type
    {
        Whisper,
        Normal,
        Shout,
        Ping
    }
}
