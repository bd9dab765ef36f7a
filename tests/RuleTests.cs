/*
 * Tests the sensor's smaller rules one at a time: curve sampling, arm curves scaled by Tilt, tilt
 * snapping, and how a fold press is read. It also tests mid-swing reversal, sweep timing, which
 * targets are pinged, ping fading, the upside-down flip of the picture, and when twisting is
 * ignored. Most tests set up a SensorRig, drive a few frames and check the outcome.
 */
using FistVR;
using MW2HeartbeatSensor.Example;
using UnityEngine;
using Xunit;

namespace MW2HeartbeatSensor.Tests
{
    /// <summary>The rules and error paths that the jobs rest on.</summary>
    public class RuleTests : SceneTest
    {
        [Fact]
        public void CurvesAndSnapsGiveTheirCommentsExamples()
        {
            // Sample interpolates linearly: 0.05 is a quarter of the way to 0.2, and a quarter of
            // 90 is 22.5. Past the last time it holds the last value.
            Assert.Equal(22.5f, HeartbeatSensor.Sample(new[] { 0f, 0.2f }, new[] { 0f, 90f }, 0.05f), 3);
            Assert.Equal(90f, HeartbeatSensor.Sample(new[] { 0f, 0.2f }, new[] { 0f, 90f }, 1f));

            var s = new SensorRig(true).Sensor;
            s.OpenTimes = new[] { 0f, 1f, 2f };
            s.OpenRotY = new[] { 0f, 95f, 90f };
            s.CloseTimes = new[] { 0f, 1f };
            s.CloseRotY = new[] { 90f, 0f };
            // With the built Tilt of 30: at time 45/95 the open curve reads 45, half of 90, and
            // gives 15, half of Tilt. At time 1 it reads 95, and the 5-degree overshoot shows as
            // 35. Closing at 0.5 reads 45 and also gives 15.
            Assert.Equal(15f, s.CurveY(true, 45f / 95f), 3);
            Assert.Equal(35f, s.CurveY(true, 1f), 3);
            Assert.Equal(15f, s.CurveY(false, 0.5f), 3);
            s.Tilt = 0f;
            // A Tilt of 0 keeps even the overshooting curve at 0.
            Assert.Equal(0f, s.CurveY(true, 1f));

            Assert.Equal(180f, s.SnapTilt(187f));
            // Values round to the nearest multiple of 15: 187/15 ≈ 12.47 gives 180, and -172/15 ≈
            // -11.47 gives -165.
            Assert.Equal(-165f, s.SnapTilt(-172f));
            s.TiltStep = 0f;
            // A TiltStep of 0 still snaps 20 to 15.
            Assert.Equal(15f, s.SnapTilt(20f));
        }

        [Fact]
        public void OnlyAPressOnTheTouchpadsTopFolds()
        {
            var hand = new FVRViveHand();
            hand.Input.TouchpadDown = true;
            hand.Input.TouchpadAxes = new Vector2(0.5f, 0.6f);
            // (0.5, 0.6) is about 39.8 degrees off straight up and counts as the top. (0.7, 0.6),
            // at about 49.4 degrees, does not.
            Assert.True(HeartbeatSensor.FoldPressed(hand));
            hand.Input.TouchpadAxes = new Vector2(0.7f, 0.6f);
            Assert.False(HeartbeatSensor.FoldPressed(hand));
            hand.Input.TouchpadAxes = new Vector2(0f, 0.2f);
            // (0, 0.2) points straight up but lies too near the centre to count.
            Assert.False(HeartbeatSensor.FoldPressed(hand));

            // Streamlined, B/Y folds and the touchpad does not.
            hand.IsInStreamlinedMode = true;
            hand.Input.TouchpadAxes = Vector2.up;
            Assert.False(HeartbeatSensor.FoldPressed(hand));
            hand.Input.BYButtonDown = true;
            Assert.True(HeartbeatSensor.FoldPressed(hand));
        }

        [Fact]
        public void ReversingMidSwingCarriesOnFromThePose()
        {
            var rig = new SensorRig(true);
            rig.Grab(rig.Sensor);
            // The rig is built open, so the first press starts closing and the second, 0.1 s
            // later, reopens.
            rig.PressFold();
            rig.Play(0.1f);
            Vector2 before = rig.Pose();
            rig.PressFold();
            Vector2 after = rig.Pose();
            // Reversing moves the pose by under 3 degrees, so the arm does not jump back to an end
            // pose.
            Assert.InRange(Mathf.Abs(after.x - before.x), 0f, 3f);
            Assert.InRange(Mathf.Abs(after.y - before.y), 0f, 3f);
            // Resumed part way through the open animation, so it ends early.
            rig.Play(0.2f);
            // 0.3 s in all is less than the full 0.4 s swing, yet the open pose is reached.
            Assert.Equal(30f, rig.Pose().x, 3);
            Assert.Equal(0f, rig.Pose().y, 3);
        }

        [Fact]
        public void SweepsStaySweepIntervalApart()
        {
            var rig = new SensorRig(true);
            rig.Grab(rig.Sensor);
            // Not a whole number of frames: each sweep's overshoot carries into the next.
            rig.Display.SweepInterval = 0.105f;
            rig.Play(2f);
            // 2 / 0.105 ≈ 19.05, so exactly 19 pings fit only if each sweep is timed from when the
            // previous one was due.
            Assert.Equal(19, Heard(rig.Display.AudEvent_Ping).Length);
        }

        [Fact]
        public void EachLiveTargetOnTheScreenIsPingedOnceASweep()
        {
            var rig = new SensorRig(true);
            SensorRig.AddSosig(0f, 5f, 1);
            SensorRig.AddSosig(0f, 20f, 1);
            SensorRig.AddSosig(6f, 12f, 0);
            // Off the screen's side; on the screen but behind, past SweepAngle; dead.
            SensorRig.AddSosig(30f, 5f, 1);
            SensorRig.AddSosig(3f, -2f, 1);
            SensorRig.AddSosig(0f, 8f, 1).BodyState = Sosig.SosigBodyState.Dead;

            // Not in use: drawn, but silent.
            rig.Play(1f);
            // Counted: the enemies at 5 m and 20 m, and the friendly at (6, 12). Left out: the
            // target 30 m to the side, the one behind, and the dead one.
            Assert.Equal(2, rig.Pings(false).Count);
            Assert.Single(rig.Pings(true));
            Assert.Empty(SM.Played);

            // The next sweep, held: the friendly is silent, the nearer enemy pongs higher.
            rig.Grab(rig.Sensor);
            rig.Play(2.5f);
            Assert.Single(Heard(rig.Display.AudEvent_Ping));
            var pongs = Heard(rig.Display.AudEvent_Pong);
            Assert.Equal(2, pongs.Length);
            // Only enemies pong. The first pong is pitched higher than the second.
            Assert.True(pongs[0].PitchRange.x > pongs[1].PitchRange.x);
            Assert.Equal(2, rig.Pings(false).Count);
        }

        [Fact]
        public void PingsFadeOverPingFadeTime()
        {
            var rig = new SensorRig(true);
            // An interval of 100 leaves a single sweep, so only fading can change the ping.
            rig.Display.SweepInterval = 100f;
            SensorRig.AddSosig(0f, 10f, 1);
            rig.Play(0.3f);
            rig.Play(1.5f);
            var mesh = rig.Display.Overlay.sharedMesh;
            // The alpha of the first vertex in submesh 2 is about halfway down 1.5 s after the
            // ping. By 3 s the ping is gone.
            Assert.InRange(mesh.colors[mesh.GetTriangles(2)[0]].a, 0.4f, 0.55f);
            rig.Play(1.5f);
            Assert.Empty(rig.Pings(false));
        }

        [Fact]
        public void UpsideDownThePictureTurnsHalfRoundUntilPastTheBand()
        {
            var rig = new SensorRig(true);
            rig.Frame();
            var mesh = rig.Display.Overlay.sharedMesh;
            // Upright, vertex 0 lies on the negative x side.
            Assert.True(mesh.vertices[0].x < 0f);

            rig.Sensor.transform.localRotation = Quaternion.Euler(0f, 0f, 180f);
            rig.Frame();
            Assert.True(mesh.vertices[0].x > 0f);
            // On its side, inside the band: still turned.
            rig.Sensor.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
            rig.Frame();
            // Rolled back to 90 degrees, the picture stays turned. Only at upright does it flip
            // back.
            Assert.True(mesh.vertices[0].x > 0f);
            rig.Sensor.transform.localRotation = Quaternion.identity;
            rig.Frame();
            Assert.True(mesh.vertices[0].x < 0f);
        }

        [Fact]
        public void NoTwistWhileShutOrDarkAndATwistCutsTheFoldShort()
        {
            var rig = new SensorRig(true);
            // An open pose with the arm short of upright.
            rig.Sensor.OpenRotZ[3] = 5f;
            rig.Grab(rig.Interface);
            // Half a click's turn, dropped once twisting is barred.
            rig.TurnHand(5f);
            // The press starts closing, and the 5 degrees turned before it is dropped rather than
            // kept toward a click.
            rig.PressFold();
            rig.Play(0.4f);
            rig.TurnHand(10f);
            rig.PressFold();
            rig.Play(0.05f);
            rig.TurnHand(10f);
            Assert.Equal(30f, rig.Sensor.Tilt);
            // Turns made while shut, and 0.05 s into opening with the screen still dark, change
            // nothing. The only sounds are the close and the open.
            Assert.Equal(2, SM.Played.Count);

            // Lit, still swinging: the click sets the pose at once.
            rig.Play(0.15f);
            Assert.True(rig.Display.IsPowered);
            rig.TurnHand(5f);
            // A fresh 5 degrees does not click, which proves the earlier turns were not carried
            // over.
            Assert.Equal(30f, rig.Sensor.Tilt);
            rig.TurnHand(5f);
            Assert.Equal(15f, rig.Sensor.Tilt);
            Assert.Equal(15f, rig.Pose().x, 3);
            // The click ends the swing at once: the pose jumps to the final open (15, 5).
            Assert.Equal(5f, rig.Pose().y, 3);
        }
    }
}
