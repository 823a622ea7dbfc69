/*
 * Flight tests for GolfPhysics that build a ground box and a ball through the Scene helpers, step
 * FrameLoop once before shooting, then step until the ball reports shotEnded and check the
 * recorded ballData, trail, samples and surface. Launch wraps that setup for full shots with an
 * aim object 200 ahead and fails the test unless Scene.StepUntil, given a limit of 3000, reports
 * that shotEnded came true. The elevation and putt tests repeat the setup by hand so they can
 * change the world or the kind of shot first.
 */
using UnityEngine;
using Xunit;

public class BallFlightTests
{
    static GolfPhysics Launch(ShotData shot)
    {
        Scene.Clear();
        Scene.Ground("fairway", new Vector3(0, -5, 150), new Vector3(200, 10, 400));
        GolfPhysics ball = Scene.Ball(new Vector3(0, 0.03f, 0));
        GameObject aim = new GameObject("aim");
        aim.transform.position = new Vector3(0, 0, 200);
        FrameLoop.Step();
        ball.LaunchShot(shot, aim, null);
        Assert.True(Scene.StepUntil(() => ball.shotEnded, 3000));
        return ball;
    }

    [Fact]
    public void DriveFliesLandsRollsAndEnds()
    {
        GolfPhysics ball = Launch(Scene.Shot(150, 11, 2700));
        Assert.InRange(ball.ballData.carry, 200f, 240f);
        Assert.True(ball.ballData.total > ball.ballData.carry);
        Assert.True(ball.ballData.roll > 0);
        Assert.InRange(ball.ballData.height, 15f, 45f);
        Assert.Equal(CourseSurface.Fairway, ball.currentSurface);
        Assert.True(ball.trailPositions.Count > 100);
        // Height and distance are sampled in pairs, so the two lists must be equally long.
        Assert.Equal(ball.heightSamples.Count, ball.distanceSamples.Count);
        Assert.True(ball.heightSamples.Count > 20);
        Assert.True(ball.positionLanded.z > 150 && ball.positionEnded.z > ball.positionLanded.z);

        // A putt from there, after the trail was reset: its roll runs from its start, its trail shows.
        ball.Reset();
        ball.ResetTrail();
        ball.PuttShot(Scene.Shot(4, 0, 0));
        Assert.True(Scene.StepUntil(() => ball.shotEnded, 1000));
        // A putt does not fly, so its whole distance must count as roll, equal to three decimals.
        Assert.Equal(ball.ballData.total, ball.ballData.roll, 3);
        Assert.True(ball.transform.GetChild(0).gameObject.activeInHierarchy);
        Assert.True(ball.transform.GetChild(0).GetComponent<LineRenderer>().enabled);
    }

    [Fact]
    public void SpinAxisCurvesTheBallToItsSide()
    {
        float right = Launch(Scene.Shot(150, 11, 2700, 10)).ballData.lateral;
        float left = Launch(Scene.Shot(150, 11, 2700, -10)).ballData.lateral;
        // The measured lateral value is put in the message, so a failure shows how far the ball
        // went; +10 must curve right past 5 and -10 left past -5.
        Assert.True(right > 5f, $"right {right}");
        Assert.True(left < -5f, $"left {left}");
    }

    [Fact]
    public void ThinAirCarriesFurther()
    {
        float seaLevel = Launch(Scene.Shot(150, 11, 2700)).ballData.carry;
        Scene.Clear();
        // The setup of Launch is repeated by hand so the elevation can be set between Scene.Clear
        // and building the ball, which Launch gives no room for.
        GlobalState.elevation = 1600f;
        Scene.Ground("fairway", new Vector3(0, -5, 150), new Vector3(200, 10, 400));
        GolfPhysics ball = Scene.Ball(new Vector3(0, 0.03f, 0));
        GameObject aim = new GameObject("aim");
        FrameLoop.Step();
        ball.LaunchShot(Scene.Shot(150, 11, 2700), aim, null);
        Assert.True(Scene.StepUntil(() => ball.shotEnded, 3000));
        Assert.True(ball.ballData.carry > seaLevel + 5f);
    }

    [Fact]
    public void PuttRollsFlatToRest()
    {
        Scene.Clear();
        Scene.Ground("green", new Vector3(0, -5, 0), new Vector3(40, 10, 40));
        GolfPhysics ball = Scene.Ball(new Vector3(0, 0.02135f, 0));
        FrameLoop.Step();
        ball.PuttShot(Scene.Shot(4, 10, 3000));
        float highest = 0;
        // highest is updated inside the predicate, so it samples the ball's height after every
        // step until the putt ends.
        Assert.True(Scene.StepUntil(() => { highest = Mathf.Max(highest, ball.transform.position.y); return ball.shotEnded; }, 1000));
        // The ball starts at 0.02135, so a top of 0.03 allows less than 0.009 of rise: the putt
        // must not hop.
        Assert.InRange(highest, 0f, 0.03f);
        Assert.Equal(CourseSurface.Green, ball.currentSurface);
        Assert.InRange(ball.transform.position.z, 1.5f, 4f);
        Assert.True(ball.GetComponent<Rigidbody>().linearVelocity.magnitude < 0.05f);
    }
}
