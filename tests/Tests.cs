/*
 * Drives the plug-in end to end through the engine, game and ModelReplacementAPI classes shown
 * here: each test builds players, loads the plug-in as the loader would, puts on the suit, then
 * steps frames and reads blend-shape weights and bone rotations. Every helper works on the one
 * shared static scene, so the constructor wipes it before each test and parallel runs are turned
 * off. Play advances whole 60 Hz frames and can run a callback after each one, which is how tests
 * feed voice, movement and death changes mid-run. Console output is captured to check log lines
 * and warnings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dissonance;
using GameNetcodeStuff;
using ModelReplacement;
using RosuneModel;
using RosuneMotion;
using UnityEngine;
using Xunit;

// スタンドインの状態は static なので並列に走らせない
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class Tests {
    /// <summary>
    /// xUnit makes a new instance for each test, so this clears the scene, the started set and the
    /// clock before every test.
    /// </summary>
    public Tests() => Engine.Clear();

    /// <summary>
    /// Sets a voice state, since the motions read it; x places the player on the x axis for the
    /// nearest-controller checks.
    /// </summary>
    static PlayerControllerB Player(float x = 0f) {
        var player = new GameObject("Player").AddComponent<PlayerControllerB>();
        player.voicePlayerState = new VoicePlayerState();
        player.transform.position = new Vector3(x, 0f, 0f);
        return player;
    }
    // ローダーと同じくプラグインを起動し、ゲームと同じくスーツを着せる
    static BodyReplacementBase Wear(PlayerControllerB player) {
        new GameObject("BepInEx").AddComponent<Plugin>();
        return ModelReplacementAPI.PutOnSuit(player.gameObject, "RosuneSuit");
    }
    /// <summary>
    /// The frame count is rounded, so 0.6 seconds plays 36 frames and 1f / 60f plays exactly one.
    /// </summary>
    static void Play(float seconds, Action eachFrame = null) {
        for(int i = 0; i < Math.Round(seconds * 60f); i++) {
            Engine.PlayFrame(1f / 60f);
            eachFrame?.Invoke();
        }
    }
    /// <summary>
    /// Reads the first skinned renderer found depth-first from the model root; a missing shape
    /// gives index -1, and an unset index reads as 0.
    /// </summary>
    static float Weight(BodyReplacementBase r, string shape) {
        var s = r.replacementModel.transform.GetComponentsInChildren<SkinnedMeshRenderer>()[0];
        return s.GetBlendShapeWeight(s.sharedMesh.GetBlendShapeIndex(shape));
    }
    /// <summary>
    /// Measured from identity, which is each bone's rest rotation because the bundle text gives
    /// objects no rotation and copies keep it.
    /// </summary>
    static float Bend(Transform bone) => Quaternion.Angle(Quaternion.identity, bone.localRotation);
    /// <summary>
    /// The finally restores the real console even when the action throws.
    /// </summary>
    static string Output(Action action) {
        var writer = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(writer);
        try { action(); } finally { Console.SetOut(console); }
        return writer.ToString();
    }
    static void AssertOneMotionEach(GameObject model) {
        Assert.Single(model.transform.GetComponentsInChildren<SecondaryMotion>());
        Assert.Single(model.transform.GetComponentsInChildren<MouthMotion>());
        Assert.Single(model.transform.GetComponentsInChildren<BlinkMotion>());
    }
    /// <summary>
    /// Only one BlinkMotion may exist in the whole scene, and it must be the one on the model's
    /// root.
    /// </summary>
    static void AssertWorn(BodyReplacementBase r, PlayerControllerB player, string prefab) {
        GameObject model = r.replacementModel;
        Assert.Equal(prefab, model.name);
        Assert.Same(player.transform, model.transform.parent);
        Assert.Same(model.GetComponent<BlinkMotion>(), Assert.Single(UnityEngine.Object.FindObjectsOfType<BlinkMotion>()));
        AssertOneMotionEach(model);
    }

    [Fact]
    public void LoadingThePluginLoadsTheBundleRegistersTheSuitAndLogs() {
        string log = Output(() => new GameObject("BepInEx").AddComponent<Plugin>());
        AssetBundle bundle = Assets.MainAssetBundle;
        Assert.NotNull(bundle.LoadAsset<GameObject>("RosuneModel"));
        // A second PopulateAssets must keep the bundle already loaded rather than load a new one.
        Assets.PopulateAssets();
        Assert.Same(bundle, Assets.MainAssetBundle);
        Assert.IsType<MRROSUNEMODEL>(ModelReplacementAPI.PutOnSuit(Player().gameObject, "RosuneSuit"));
        Assert.Contains("[Info   :RosuneModel] Plugin com.sampledev.rosunemodel is loaded!", log);
    }

    [Fact]
    public void WearingRosuneSuitPutsACopyOfTheModelWithItsMotionsOnThePlayer() {
        var player = Player();
        var r = Wear(player);
        Assert.IsType<MRROSUNEMODEL>(r);
        AssertWorn(r, player, "RosuneModel");
    }

    [Fact]
    public void LethalCompanyReplacementWearsItsOwnPrefab() {
        new GameObject("BepInEx").AddComponent<Plugin>();
        var player = Player();
        AssertWorn(player.gameObject.AddComponent<MRLETHALCOMPANYROSUNE>(), player, "LethalCompany用Rosune");
    }

    [Fact]
    public void AddMotionsSkipsAMissingModelAndNeverStacks() {
        // A null model is tolerated, and a second call on the same model adds no further motions.
        MRROSUNEMODEL.AddMotions(null);
        var model = new GameObject("model");
        MRROSUNEMODEL.AddMotions(model);
        MRROSUNEMODEL.AddMotions(model);
        AssertOneMotionEach(model);
    }

    [Fact]
    public void BlinkClosesAndReopensThenStaysShutWhenDead() {
        var player = Player();
        var r = Wear(player);
        var weights = new List<float>();
        Play(6f, () => weights.Add(Weight(r, "blink")));
        // The first frame with the lid fully shut at 100; the next assert needs a later frame back
        // at 0, so the blink reopened.
        int shut = weights.IndexOf(100f);
        Assert.True(shut >= 0);
        Assert.Contains(0f, weights.Skip(shut));

        player.isPlayerDead = true;
        // These 36 frames are not sampled, giving the lid time to close after death before every
        // weight must read 100.
        Play(0.6f);
        weights.Clear();
        Play(1f, () => weights.Add(Weight(r, "blink")));
        Assert.All(weights, w => Assert.Equal(100f, w));
    }

    [Fact]
    public void MouthFollowsTheVoiceAndClosesWhenDead() {
        var player = Player();
        var r = Wear(player);
        VoicePlayerState voice = player.voicePlayerState;
        voice.IsSpeaking = true;
        voice.Amplitude = 0.01f;
        Play(1f);
        // Speaking at amplitude 0.01 must settle near 50 within a second and at 0.0001 near 40,
        // and the mouth must close when speaking stops, or when the player is dead even while
        // speaking.
        Assert.InRange(Weight(r, "vrc.v_aa"), 49f, 51f);
        voice.Amplitude = 0.0001f;
        Play(1f);
        Assert.InRange(Weight(r, "vrc.v_aa"), 39f, 41f);
        voice.IsSpeaking = false;
        Play(1f);
        Assert.InRange(Weight(r, "vrc.v_aa"), 0f, 1f);
        voice.IsSpeaking = true;
        player.isPlayerDead = true;
        Play(1.5f);
        Assert.InRange(Weight(r, "vrc.v_aa"), 0f, 1f);
    }

    [Fact]
    public void TailSwingsWhenMovedSettlesWhenStillAndSnapsBackAfterAJump() {
        var player = Player();
        var r = Wear(player);
        // Depth-first order with the model root first, so bones[0] is the first tail or Ear
        // transform met in the copied hierarchy.
        Transform[] bones = r.replacementModel.transform.GetComponentsInChildren<Transform>()
            .Where(b => b.name.StartsWith("tail") || b.name.StartsWith("Ear")).ToArray();
        Transform tail = bones[0];
        // Distance from each bone with children to its first child; the last assert needs these
        // unchanged, so the motion may rotate bones but never stretch them.
        Func<float[]> lengths = () => bones.Where(b => b.childCount > 0)
            .Select(b => Vector3.Distance(b.position, b.GetChild(0).position)).ToArray();
        float[] rest = lengths();
        // 3/60 units a frame is 3 units a second, so the 30 frames below move the player 1.5
        // units.
        Action sideways = () => player.transform.position += new Vector3(3f / 60f, 0f, 0f);

        Play(0.5f, sideways);
        Assert.True(Bend(tail) > 5f);
        // Three still seconds (180 frames) must let the swing decay below one degree.
        Play(3f);
        Assert.True(Bend(tail) < 1f);
        Play(0.5f, sideways);
        // A 10-unit jump within one frame must not fling the bones: after that single frame every
        // bone is within half a degree of rest.
        player.transform.position += new Vector3(10f, 0f, 0f);
        Play(1f / 60f);
        Assert.All(bones, b => Assert.True(Bend(b) < 0.5f));
        Assert.Equal(rest, lengths(), (a, b) => Math.Abs(a - b) < 1e-4f);
    }

    [Fact]
    public void DeathAndOwnerRules() {
        var player = Player();
        var r = Wear(player);
        GameObject model = r.replacementModel;
        // IsDead fills this ref with the controller it finds, here the wearing player.
        Component controller = null;
        Assert.False(DeathUtil.IsDead(model, ref controller));
        Assert.Same(player, controller);
        player.isPlayerDead = true;
        Assert.True(DeathUtil.IsDead(model, ref controller));
        // The dead-body object counts as dead through the same controller.
        r.replacementDeadBody = new GameObject("corpse");
        Assert.True(DeathUtil.IsDead(r.replacementDeadBody, ref controller));

        // A DeadBodyInfo at x=50 makes its children and nearby loose objects count as dead: 0.5
        // units away counts, 2 units away does not.
        var body = new GameObject("body").AddComponent<DeadBodyInfo>();
        body.transform.position = new Vector3(50f, 0f, 0f);
        var ragdoll = new GameObject("ragdoll");
        ragdoll.transform.parent = body.transform;
        Assert.True(DeathUtil.IsDead(ragdoll, ref controller));
        var loose = new GameObject("loose");
        loose.transform.position = new Vector3(50.5f, 0f, 0f);
        Assert.True(DeathUtil.IsDead(loose, ref controller));
        loose.transform.position = new Vector3(52f, 0f, 0f);
        Assert.False(DeathUtil.IsDead(loose, ref controller));

        Assert.Same(player, DeathUtil.FindController(model));
        // Set as the worn model, loose leads back to the player even though it has no parent.
        r.replacementModel = loose;
        Assert.Same(player, DeathUtil.FindController(loose));
        r.replacementModel = model;
        // With loose at 52, players at 49, 53 and 55.5 are 3, 1 and 3.5 units away (the first
        // player is 52 away), so the one at 53 is chosen.
        Player(49f);
        var nearest = Player(53f);
        Player(55.5f);
        Assert.Same(nearest, DeathUtil.FindController(loose));
        // At 70 the closest player, at 55.5, is 14.5 away, too far to count, so no controller is
        // returned.
        loose.transform.position = new Vector3(70f, 0f, 0f);
        Assert.Null(DeathUtil.FindController(loose));
    }

    [Fact]
    public void AModelWithoutShapesWarnsAndStillPlays() {
        // A mesh with no blend shapes: the blink and mouth motions must each log a warning naming
        // itself, and playing must not throw.
        var model = new GameObject("bare");
        model.AddComponent<SkinnedMeshRenderer>().sharedMesh = new Mesh();
        MRROSUNEMODEL.AddMotions(model);
        string log = Output(() => Play(1f));
        Assert.Contains("[BlinkMotion]", log);
        Assert.Contains("[MouthMotion]", log);
    }
}
