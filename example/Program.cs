// Plays the hosts' part on the stand-ins: the loader starts the plug-in, the game puts the suit
// "RosuneSuit" on a player, and the engine plays 8 seconds at 60 frames a second while the player
// speaks, moves sideways, then dies.
using System;
using System.Linq;
using Dissonance;
using GameNetcodeStuff;
using ModelReplacement;
using UnityEngine;

new GameObject("BepInEx_Manager").AddComponent<RosuneModel.Plugin>();

var player = new GameObject("Player").AddComponent<PlayerControllerB>();
var voice = player.voicePlayerState = new VoicePlayerState();
GameObject model = ModelReplacementAPI.PutOnSuit(player.gameObject, "RosuneSuit").replacementModel;

var face = model.transform.GetComponentsInChildren<SkinnedMeshRenderer>()[0];
int blink = face.sharedMesh.GetBlendShapeIndex("blink");
int mouth = face.sharedMesh.GetBlendShapeIndex("vrc.v_aa");
Transform tail = model.transform.GetComponentsInChildren<Transform>().First(t => t.name == "tailroot");
Quaternion rest = tail.localRotation;

float blinkPeak = 0f;
for(int frame = 1; frame <= 8 * 60; frame++) {
    float t = frame / 60f;
    voice.IsSpeaking = t < 6.5f;
    voice.Amplitude = 0.01f + 0.01f * (float)Math.Sin(t * 3f);
    if(t >= 2.5f && t < 4.5f) player.transform.position += new Vector3(3f / 60f, 0f, 0f);
    player.isPlayerDead = t >= 6f;

    Engine.PlayFrame(1f / 60f);
    blinkPeak = Math.Max(blinkPeak, face.GetBlendShapeWeight(blink));
    if(frame % 30 == 0) {
        Console.WriteLine($"t={Time.time:0.0}s  blink(peak)={blinkPeak,3:0}  mouth={face.GetBlendShapeWeight(mouth),3:0}  tail={Quaternion.Angle(rest, tail.localRotation),5:0.0}°  dead={player.isPlayerDead}");
        blinkPeak = 0f;
    }
}
