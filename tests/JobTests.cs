using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One test a job of the game: the start's scene, input typed as the start reads it, frames stepped,
/// results read off the game's objects.
/// </summary>
public class JobTests
{
    readonly Scene _scene = Scene.Build();

    void Run(string line) => Program.Run(_scene, line, TextWriter.Null);

    Player Slot(int index) => _scene.game.players[index];

    Leader LeaderOf(int index) => _scene.game.players[index].leader;

    static void AssertNear(Vector3 expected, Vector3 actual, float tolerance = 0.01f) =>
        Assert.True((expected - actual).magnitude < tolerance, $"expected {expected}, got {actual}");

    bool RunUntil(string line, System.Func<bool> done, int frames = 200)
    {
        for (var i = 0; i < frames && !done(); i++)
        {
            Run(line);
        }
        return done();
    }

    [Fact]
    public void Boot_SpawnsTwoZombieLeadersFacingEachOtherThatLandInTheirColours()
    {
        Run("1");
        Assert.Equal("Leader P1", LeaderOf(0).gameObject.name);
        Assert.Equal("Leader P2", LeaderOf(1).gameObject.name);
        Assert.Equal(Player.PlayerState.zombie, Slot(1).state);
        AssertNear(new Vector3(-5, 10, 0), LeaderOf(0).transform.position);
        AssertNear(new Vector3(5, 10, 0), LeaderOf(1).transform.position);
        Assert.True(LeaderOf(0).transform.forward.x > 0.99f && LeaderOf(1).transform.forward.x < -0.99f);
        Run("90");
        Assert.Equal(0.4f, LeaderOf(0).transform.position.y, 2);
        Assert.Equal((Color)Slot(1).color, LeaderOf(1).transform.Find("Visual").GetComponent<Renderer>().sharedMaterial.color);
        Assert.Equal((Color)Slot(0).color, LeaderOf(0).face.sharedMaterial.color);
        Assert.Same(_scene.music.intros[0], _scene.music.layers[0].lastClip);
        Assert.Equal(1, _scene.music.layers[0].volume);
    }

    [Fact]
    public void Joining_TakesTheFirstZombieSlotThenAddsALeaderMidRound()
    {
        Run("60");
        Run("1 P2_Action");
        Assert.Equal(Player.PlayerState.playing, Slot(0).state);
        Assert.Equal("P2", Slot(0).input.name);
        Assert.Same(Slot(0), Slot(0).input.player);
        Run("1 P1_Horizontal=0.5");
        Assert.Equal("P1", Slot(1).input.name);
        Assert.False(_scene.game.CanEjectPlayer());

        Run("1 P3_Action");
        Assert.Equal(Player.PlayerState.playing, Slot(2).state);
        var spawned = LeaderOf(2).transform.position;
        Assert.Equal(10, spawned.y, 2);
        Assert.True(new Vector2(spawned.x, spawned.z).magnitude <= 5);
        Assert.True(_scene.game.CanEjectPlayer());
    }

    [Fact]
    public void Running_FollowsTheStickInTheCameraFrameAndJumpsOnlyFromTheGround()
    {
        Run("90");
        Run("1 P1_Action");
        Run("120");
        var leader = LeaderOf(0);
        var body = leader.GetComponent<Rigidbody>();
        var audio = leader.GetComponent<AudioSource>();
        audio.lastClip = null;
        var bob = 0f;
        for (var i = 0; i < 30; i++)
        {
            Run("1 P1_Horizontal=1");
            bob = Mathf.Max(bob, leader.transform.Find("Visual").localPosition.y);
            Assert.True(body.velocity.magnitude <= leader.movementSpeed + 0.01f);
        }
        Assert.True(leader.transform.position.x > -1.5f);
        Assert.True(Mathf.Abs(leader.transform.position.z) < 0.1f);
        Assert.True(leader.transform.forward.x > 0.9f);
        Assert.Contains(audio.lastClip, leader.details.stepSounds.clips);
        Assert.True(bob > 0);

        Run("1 P1_Action");
        Run("2");
        var rising = body.velocity.y;
        Assert.True(rising > 5);
        Run("1 P1_Action");
        Run("2");
        Assert.True(body.velocity.y < rising);
        Run("60");
        var falling = body.velocity.y;
        Run("6");
        Assert.True(falling - body.velocity.y > 0.1f * 9.81f * 2);
    }

    [Fact]
    public void Trail_KeepsTheNewestDominoesOneSpacingApartInThePlayersColour()
    {
        _scene.leaderPrefab.maxTrailCount = 5;
        Run("90");
        Run("60 P1_Vertical=1");
        var trail = Program.Trail(LeaderOf(0));
        Assert.Equal(5, trail.Count);
        Assert.Equal(8, LeaderOf(0).GetTrailFront().index);
        Assert.All(trail.Zip(trail.Skip(1)), p => Assert.Equal(1, p.Second.transform.position.z - p.First.transform.position.z, 2));
        Assert.True(trail[0].transform.position.z > 4);
        Assert.Equal((Color)Slot(0).color, trail[0].face.sharedMaterial.color);
    }

    [Fact]
    public void Toppling_RunsOnAlongTheTrailAndScaresItsOwner()
    {
        Run("60");
        Run("60 P1_Vertical=1");
        Run("1 P2_Action");
        Run("90");
        Run("25 P2_Vertical=1");
        var trail = Program.Trail(LeaderOf(0));
        var scared = false;
        for (var i = 0; i < 300; i++)
        {
            Run(i < 70 ? "1 P2_Horizontal=-1" : "1");
            scared |= LeaderOf(0).face.sharedMaterial.textureOffsets.GetValueOrDefault("_MainTex").x == 0.5f;
        }
        var hit = trail.Single(d => d.toppledBy == LeaderOf(1).gameObject);
        Assert.All(trail.Where(d => d.index < hit.index), d => Assert.Equal(Domino.DominoState.standing, d.state));
        Assert.All(trail.Where(d => d.index >= hit.index), d => Assert.Equal(Domino.DominoState.fallen, d.state));
        Assert.True(scared);
        Run("120");
        Assert.Equal(Vector2.zero, LeaderOf(0).face.sharedMaterial.textureOffsets["_MainTex"]);
    }

    [Fact]
    public void Toppling_IgnoresLowHitsAndTheOwnLeaderAtItsFrontDomino()
    {
        Run("60");
        Run("60 P1_Vertical=1");
        Run("90");
        var leader = LeaderOf(0);
        var front = leader.GetTrailFront();
        var middle = Program.Trail(leader)[4];
        Hit(middle.transform.position + Vector3.up * 0.05f);
        leader.transform.position = front.transform.position + Vector3.up;
        Run("30");
        Assert.Equal(Domino.DominoState.standing, middle.state);
        Assert.Equal(Domino.DominoState.standing, front.state);
        Assert.Equal(leader.gameObject, front.toppledBy);
        Assert.True(leader.transform.Find("Pusher").gameObject.activeSelf);
        Hit(middle.transform.position + Vector3.up);
        Run("3");
        Assert.Equal(Domino.DominoState.falling, middle.state);
    }

    static void Hit(Vector3 at)
    {
        var slab = new GameObject("Slab");
        slab.AddComponent<Rigidbody>().useGravity = false;
        slab.AddComponent<BoxCollider>().size = new Vector3(2, 0.1f, 0.5f);
        slab.transform.position = at;
    }

    [Fact]
    public void Stun_FromABumpEndsUprightButEliminatesWhenTilted()
    {
        Run("90");
        Run("1 P1_Action");
        Run("120");
        var stunned = LeaderOf(0);
        var pusher = stunned.transform.Find("Pusher").gameObject;
        Assert.True(RunUntil("1 P2_Horizontal=-1", () => !pusher.activeSelf));
        Assert.True(LeaderOf(1).transform.Find("Pusher").gameObject.activeSelf);
        Run("40");
        Assert.True(pusher.activeSelf && stunned.isPlaying);

        Run("30 P2_Horizontal=-1");
        Assert.True(RunUntil("1 P2_Horizontal=1", () => !pusher.activeSelf));
        stunned.transform.rotation = Quaternion.AngleAxis(60, Vector3.forward) * stunned.transform.rotation;
        Run("3");
        Assert.False(stunned.isPlaying);
        Assert.False(pusher.activeSelf);
        Assert.Contains(stunned.GetComponent<AudioSource>().lastClip, stunned.details.deathSounds.clips);
        Assert.True(_scene.shake.transform.localPosition.magnitude > 0);
    }

    [Fact]
    public void Killbox_EliminatesAndHidesALeaderThatRunsOffAndDestroysItsDominoes()
    {
        Run("90");
        var leader = LeaderOf(0);
        Run("150 P1_Horizontal=-1");
        Assert.False(leader.isPlaying);
        Assert.False(leader.gameObject.activeSelf);
        Run("60");
        Assert.True(leader.GetTrailFront() == null);
    }

    [Fact]
    public void RoundEnd_ShowsTheWinnerZoomsOnItAndStartsAFreshRoundThenDominates()
    {
        Run("90");
        for (var round = 1; round <= 3; round++)
        {
            var loser = LeaderOf(0);
            var winner = LeaderOf(1);
            Run("150 P1_Horizontal=-1");
            Assert.Same(Slot(1).victoryText, _scene.game.winnerName.image.sprite);
            Assert.Same(round < 3 ? _scene.game.normalWin : _scene.game.dominatingWin, _scene.game.winMessage.image.sprite);
            Assert.True(_scene.game.winMessage.gameObject.activeSelf);
            Assert.Same(winner.transform, _scene.zoom.zoomTarget);
            Run("300");
            Assert.False(_scene.game.rearCollider.enabled);
            Assert.Equal(0, _scene.music.layers[1].volume);
            Run("150");
            Assert.True(loser == null && winner == null);
            Assert.True(LeaderOf(0).isPlaying && LeaderOf(1).isPlaying);
            Assert.True(_scene.game.rearCollider.enabled);
            Assert.False(_scene.game.noWin.isPlaying);
        }
    }

    [Fact]
    public void RoundEnd_DrawWithinThreeSecondsOfAWinPlaysTheDrawAndResetsTheStreak()
    {
        Run("90");
        Run("150 P1_Horizontal=-1");
        Run("450");
        Run("150 P1_Horizontal=-1");
        Run("450");
        Assert.False(_scene.game.noWin.isPlaying);
        Run("150 P1_Horizontal=-1 P2_Horizontal=1");
        Assert.True(_scene.game.noWin.isPlaying && _scene.game.noWin.gameObject.activeSelf);
        Assert.Null(_scene.zoom.zoomTarget);
        Run("90");
        Assert.False(_scene.game.winnerName.gameObject.activeSelf || _scene.game.winMessage.gameObject.activeSelf);
        Run("360");
        Run("150 P1_Horizontal=-1");
        Assert.Same(_scene.game.normalWin, _scene.game.winMessage.image.sprite);
    }

    [Fact]
    public void RoundEnd_RemovesAPlayerIdleForTenSecondsToTheEndAndRefillsAZombie()
    {
        Run("90");
        Run("1 P1_Action");
        Run("1 P2_Action");
        Run("660");
        Run("150 P2_Horizontal=1");
        Run("500");
        Assert.Equal(new[] { "P2", "P3", "P4", "P1" }, _scene.game.players.Select(p => p.name));
        Assert.Equal(Player.PlayerState.playing, Slot(0).state);
        Assert.Equal(Player.PlayerState.zombie, Slot(1).state);
        Assert.Equal(Player.PlayerState.absent, Slot(3).state);
        Assert.Null(Slot(3).input.name);
        Assert.True(LeaderOf(0).isPlaying && LeaderOf(1).isPlaying);
        Assert.Null(LeaderOf(2));
    }

    [Fact]
    public void Music_StartsEveryLayerFadesLayerOneWithPlayAndResyncsEachMinute()
    {
        var layers = _scene.music.layers;
        Assert.Equal(new float[] { 1, 0 }, layers.Select(l => l.volume));
        Assert.All(layers, l => Assert.Equal(AudioSettings.dspTime + 8, l.scheduledTime));
        Assert.Same(_scene.music.intros[1], layers[1].lastClip);
        Run("1");
        Run("1");
        Assert.Equal(0.2f, layers[1].volume, 3);
        Run("320");
        var before = layers[1].volume;
        Run("1");
        Assert.Equal(before - 0.005f, layers[1].volume, 4);
        Run("200");

        Run("60 P1_Horizontal=1");
        before = layers[1].volume;
        Run("1 P1_Horizontal=1");
        Assert.Equal(before + 0.02f, layers[1].volume, 4);

        layers[0].timeSamples = 1234;
        Run("3300");
        Assert.Equal(1234, layers[1].timeSamples);

        var reloaded = Scene.Build();
        Assert.All(reloaded.music.layers, l => Assert.Equal(AudioSettings.dspTime + 8, l.scheduledTime));
    }

    [Fact]
    public void Menu_StopsTimeNavigatesClosesAndQuits()
    {
        var menu = _scene.menu;
        Run("10 Submit");
        Run("1 Menu");
        Assert.Equal(0, Time.timeScale);
        Assert.Same(menu.resumeButton.gameObject, EventSystem.current.currentSelectedGameObject);
        Assert.Equal(menu.resumeButton.transform.position.ToString(), menu.cursor.transform.position.ToString());
        var time = Time.time;
        Run("1 Vertical=-1");
        Run("10");
        Assert.Equal(time, Time.time);
        Assert.Same(menu.quitButton.gameObject, EventSystem.current.currentSelectedGameObject);
        Assert.Equal(0.8f, menu.cursor.transform.localScale.x, 2);
        Run("1 Vertical=1");
        Run("1 Submit");
        Assert.False(menu.menuRoot.activeSelf);
        Assert.Equal(1, Time.timeScale);

        foreach (var closing in new[] { "1 Cancel", "1 Menu" })
        {
            Run("1 Menu");
            Run("1");
            Run(closing);
            Assert.False(menu.menuRoot.activeSelf);
        }
        Run("1");
        Run("1 Menu");
        EventSystem.current.SetSelectedGameObject(null);
        Run("1");
        Run("1 Cancel");
        Assert.False(menu.menuRoot.activeSelf);
        menu.ShowMenu();
        menu.ChangePlayerCount(3);
        Assert.False(menu.menuRoot.activeSelf);
        Assert.False(Application.quitRequested);
        Run("1");

        Run("1 Menu");
        Run("1 Vertical=-1");
        Run("1 Submit");
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void Cameras_ZoomOnTheWinnerShakeByTraumaAndMirrorBelowTheFloor()
    {
        var trauma = typeof(CameraShake).GetField("_trauma", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        Run("1");
        var main = _scene.shake.transform;
        var mirrored = _scene.reflection.transform.position;
        Assert.Equal(new Vector3(main.position.x, -main.position.y, main.position.z).ToString(), mirrored.ToString());
        Assert.Same(_scene.reflection.GetComponent<Camera>().targetTexture, _scene.floor.sharedMaterial.mainTexture);
        Assert.Equal(Mathf.Max(_scene.reflection.toNear, 1), _scene.reflection.GetComponent<Camera>().nearClipPlane);

        _scene.shake.Shake(0.4f);
        _scene.shake.Shake(0.4f);
        _scene.shake.Tremble(0.5f);
        Assert.Equal(0.8f, (float)trauma.GetValue(_scene.shake), 4);
        _scene.shake.Tremble(0.9f);
        Assert.Equal(0.9f, (float)trauma.GetValue(_scene.shake), 4);
        Run("1");
        var wave = Mathf.Sin(10 * Time.time * Mathf.PI * 2);
        Assert.Equal(wave * 0.01f * 0.81f, main.localPosition.x, 5);
        Run("60");
        Assert.Equal(0, (float)trauma.GetValue(_scene.shake));
        Assert.Equal(Vector3.zero.ToString(), main.localPosition.ToString());

        Run("90");
        Run("150 P1_Horizontal=-1");
        var rig = _scene.zoom.transform;
        var winner = LeaderOf(1).transform;
        Run("150");
        AssertNear(winner.position + Vector3.Scale(new Vector3(0, 12, -18), new Vector3(0.5f, 0.3f, 0.7f)), rig.position, 0.5f);
        Assert.True(Vector3.Dot(rig.forward, (winner.position - rig.position).normalized) > 0.99f);
        var dof = rig.GetComponentInChildren<UnityStandardAssets.ImageEffects.DepthOfField>();
        Assert.Equal((winner.position - rig.position).magnitude, dof.focalLength, 0);
    }

    [Fact]
    public void RemovalFeedback_ShowsTheZombieMarkerUntilJoinedThenTheIdleAllowance()
    {
        Run("2");
        var feedback = FeedbackRegistry.Of(LeaderOf(0));
        Assert.True(feedback.zombieFeedback.enabled && !feedback.bar.enabled);
        Run("1 P1_Action");
        Run("1");
        Assert.False(feedback.zombieFeedback.enabled);
        Assert.True(feedback.bar.enabled);
        Run("300");
        Assert.Equal(0.5f, feedback.bar.sharedMaterial.floats[Shader.PropertyToID("_Remaining")], 1);
        Assert.Equal(LeaderOf(0).transform.position.ToString(), feedback.transform.position.ToString());
        Assert.True(FeedbackRegistry.Of(LeaderOf(1)).zombieFeedback.enabled);
    }
}
