// Stand-in for the game's classes that the plug-in finds by name at run time (the game is not to be
// had here).
using UnityEngine;

namespace GameNetcodeStuff {
    public class PlayerControllerB : MonoBehaviour {
        public bool isPlayerDead;
        public Dissonance.VoicePlayerState voicePlayerState;
    }
}

namespace Dissonance {
    public class VoicePlayerState {
        public bool IsSpeaking { get; set; }
        public float Amplitude { get; set; }
    }
}

public class DeadBodyInfo : MonoBehaviour { }
