/*
 * Each test drives one scene, built fresh per test instance by xUnit, through Program.Run with
 * command lines, then checks players, banner and trail objects directly.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules the jobs rest on that the job tests do not reach.
/// </summary>
public class RuleTests
{
    readonly Scene _scene = Scene.Build();

    /// <summary>
    /// Output goes to TextWriter.Null, so the tests judge only scene state.
    /// </summary>
    void Run(string line) => Program.Run(_scene, line, TextWriter.Null);

    [Fact]
    public void APressInAFrameWithoutAPhysicsStepIsHeldForTheNextFixedUpdateOnly()
    {
        Run("90");
        Run("1 P1_Action");
        var channel = _scene.game.players[0].input;
        // Before any physics step has consumed it, the press still shows as down since the last
        // fixed update.
        Assert.True(channel.GetButtonState(InputManager.ButtonID.Action, InputManager.ButtonState.downSinceLastFixedUpdate));
        Run("1");
        Assert.True(_scene.game.players[0].leader.GetComponent<Rigidbody>().velocity.y > 5);
        // One more run clears the down flag and sets the up flag.
        Assert.False(channel.GetButtonState(InputManager.ButtonID.Action, InputManager.ButtonState.downSinceLastFixedUpdate));
        Assert.True(channel.GetButtonState(InputManager.ButtonID.Action, InputManager.ButtonState.upSinceLastFixedUpdate));
    }

    [Fact]
    public void ABannerGlidesOutAndHidesOrDropsBelowTheScreen()
    {
        var banner = _scene.game.winnerName;
        Run("1");
        banner.Animate(0.5f);
        Run("30");
        // After Animate(0.5f) and 30 runs, the banner is still shown and has moved right of its
        // initial x.
        Assert.True(banner.gameObject.activeSelf && banner.transform.localPosition.x > banner.initial.x);
        Run("600");
        Assert.False(banner.gameObject.activeSelf);
        Assert.True((banner.transform.localPosition - banner.exit).magnitude <= 1);

        banner.Animate(2);
        Run("30");
        var height = banner.transform.localPosition.y;
        // Dropping mid-animation first lifts the banner, then hides it at or below -800.
        banner.Drop();
        Run("1");
        Assert.True(banner.transform.localPosition.y > height);
        Run("120");
        Assert.False(banner.gameObject.activeSelf);
        Assert.True(banner.transform.localPosition.y <= -800);
    }

    [Fact]
    public void TheTrailRingBufferWrapsAt32()
    {
        _scene.leaderPrefab.maxTrailCount = 32;
        Run("90");
        // Up, right, then down moves leave more than 32 trail points, forcing the buffer to wrap.
        Run("72 P1_Vertical=1");
        Run("102 P1_Horizontal=1");
        Run("144 P1_Vertical=-1");
        var leader = _scene.game.players[0].leader;
        var front = leader.GetTrailFront();
        var trail = Program.Trail(leader);
        Assert.Equal(32, trail.Count);
        Assert.Equal(Enumerable.Range(0, 32), trail.Select(d => d.index).OrderBy(i => i));
        // The front sits one slot before trail[0], modulo 32: trail[0].index 5 gives front 4.
        Assert.Equal((trail[0].index + 31) % 32, front.index);
        Assert.True(front.index < 31);
    }
}
