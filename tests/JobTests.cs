/*
 * Tests whole jobs by driving a SensorRig through grabs, fold presses, twists and timed play, the
 * way the host would. Each test then checks the pose, screen power, pings, sounds and buzzes that
 * result. SceneTest supplies the shared scene and the helpers Heard and Glass.
 */
using FistVR;
using MW2HeartbeatSensor.Example;
using UnityEngine;
using Xunit;

namespace MW2HeartbeatSensor.Tests
{
    /// <summary>One test a job, driven as the host drives the sensor.</summary>
    public class JobTests : SceneTest
    {
        [Fact]
        public void FoldingTheHeldSensorSwingsTheArmAndPowersTheScreen()
        {
            // A rig built with false starts shut, so this first press opens it.
            var rig = new SensorRig(false);
            rig.Grab(rig.Sensor);
            rig.PressFold();
            Assert.True(rig.Sensor.IsOpen);
            // A press plays exactly one open sound, at the moment of the press and not at the end
            // of the swing.
            Assert.Single(Heard(rig.Sensor.AudEvent_Open));

            // Mid-swing, and dark until PowerOnTime.
            rig.Play(0.1f);
            // After 0.1 s, pose.y lies between the shut 90 and the open 0, and the screen is still
            // dark.
            Assert.InRange(rig.Pose().y, 10f, 80f);
            Assert.False(rig.Display.IsPowered);
            rig.Play(0.3f);
            Assert.True(rig.Display.IsPowered);
            // By 0.4 s the swing has ended at the open pose (30, 0), where x equals the built Tilt
            // of 30.
            Assert.Equal(30f, rig.Pose().x, 3);
            Assert.Equal(0f, rig.Pose().y, 3);

            // Closing acts at once: IsOpen, the close sound and the screen power all change on the
            // press itself. The arm then needs the next 0.4 s to reach the shut pose (0, 90).
            rig.PressFold();
            Assert.False(rig.Sensor.IsOpen);
            Assert.Single(Heard(rig.Sensor.AudEvent_Close));
            Assert.False(rig.Display.IsPowered);
            rig.Play(0.4f);
            Assert.Equal(0f, rig.Pose().x, 3);
            Assert.Equal(90f, rig.Pose().y, 3);
        }

        [Fact]
        public void TheHeadsGrabFoldsTheSensorToo()
        {
            // A rig built with true starts open. A press made while holding the head closes it,
            // just as holding the base does.
            var rig = new SensorRig(true);
            rig.Grab(rig.Interface);
            rig.PressFold();
            Assert.False(rig.Sensor.IsOpen);
            Assert.Single(Heard(rig.Sensor.AudEvent_Close));
        }

        [Fact]
        public void TwistingTheHeadClicksItRoundAStepTheOtherWay()
        {
            var rig = new SensorRig(true);
            rig.Grab(rig.Interface);
            // 5 degrees is less than half of a 15-degree step, which is 7.5, so nothing snaps and
            // nothing plays.
            rig.TurnHand(5f);
            Assert.Equal(30f, rig.Sensor.Tilt);
            Assert.Empty(SM.Played);

            // Past half a step.
            rig.TurnHand(5f);
            // The second turn brings the total to 10, past 7.5. Tilt drops one step, from 30 to
            // 15, as the hand turns the positive way, and pose.x follows at once.
            Assert.Equal(15f, rig.Sensor.Tilt);
            Assert.Equal(15f, rig.Pose().x, 3);
            var click = Assert.Single(SM.Played);
            // The click reuses the attach clips at volume 0.1 and pitch 1.5, and gives one hover
            // buzz.
            Assert.Same(rig.Sensor.AudClipAttach.Clips, click.Event.Clips);
            Assert.Equal(0.1f, click.VolumeRange.x);
            Assert.Equal(1.5f, click.PitchRange.x);
            Assert.Equal(new[] { rig.Hand.Buzzer.Buzz_OnHoverInteractive }, rig.Hand.Buzzes);
        }

        [Fact]
        public void TheSweepPingsWhatItReachesOnTheScreen()
        {
            var rig = new SensorRig(true);
            SensorRig.AddSosig(0f, 10f, 1);
            SensorRig.AddSosig(-5f, 20f, 0);
            SensorRig.AddSosig(0f, -10f, 1);
            rig.Grab(rig.Sensor);
            // 0.5 s covers one sweep. The enemy 10 m ahead and the friendly are drawn, but the
            // enemy 10 m behind is not.
            rig.Play(0.5f);

            var enemy = Assert.Single(rig.Pings(false));
            Assert.Equal(0f, enemy.x, 3);
            // Worked value: -0.37 + 10/40.64 = -0.37 + 0.246 = -0.124.
            Assert.Equal(-0.37f + 10f / 40.64f, enemy.y, 3);
            var friend = Assert.Single(rig.Pings(true));
            // Sideways, the divisor is 40.64 × 0.0556 / 0.0411 ≈ 54.98, so -5 m gives about
            // -0.091.
            Assert.Equal(-5f / (40.64f * 0.0556f / 0.0411f), friend.x, 3);
            Assert.Single(Heard(rig.Display.AudEvent_Ping));
            // There is one ping per sweep and one pong. The pong is pitched about 1.777 for the
            // enemy at 10 m.
            Assert.Equal(1.777f, Assert.Single(Heard(rig.Display.AudEvent_Pong)).PitchRange.x, 2);
        }

        [Fact]
        public void ClosingFadesTheScreenAndOpeningClearsItsPings()
        {
            var rig = new SensorRig(true);
            SensorRig.AddSosig(0f, 10f, 1);
            rig.Grab(rig.Sensor);
            rig.Play(0.5f);
            // Glass reads 1 while the sensor is open and powered.
            Assert.Equal(1f, Glass(rig));
            Assert.Single(rig.Pings(false));

            rig.PressFold();
            rig.Play(0.25f);
            // Partway through closing, the glass is dimming and the old ping is still drawn. By
            // 0.55 s it has settled at 0.35 and the overlay is off.
            Assert.InRange(Glass(rig), 0.6f, 0.7f);
            Assert.Single(rig.Pings(false));
            rig.Play(0.3f);
            Assert.Equal(0.35f, Glass(rig), 3);
            Assert.False(rig.Display.OverlayRenderer.enabled);

            rig.PressFold();
            rig.Play(0.2f);
            Assert.True(rig.Display.IsPowered);
            Assert.True(rig.Display.OverlayRenderer.enabled);
            // 0.2 s after reopening, the screen is lit again and the pings from before closing are
            // gone.
            Assert.Empty(rig.Pings(false));
        }

        [Fact]
        public void MountedTheSensorFollowsTheGunItIsOn()
        {
            var rig = new SensorRig(true);
            var gun = new GameObject("Gun").AddComponent<FVRPhysicalObject>();
            // Turning 90 degrees about Y points the gun's forward along +X. The sensor reads its
            // orientation through curMount.Parent.
            gun.transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
            rig.Sensor.curMount = gun.gameObject.AddComponent<FVRFireArmAttachmentMount>();
            rig.Sensor.curMount.Parent = gun;
            SensorRig.AddSosig(10f, 0f, 1);
            rig.Play(0.5f);

            // The gun points along +X: the sosig there is straight ahead on the screen.
            Assert.Equal(0f, Assert.Single(rig.Pings(false)).x, 3);
            // Tipped up to the zenith, ahead stays where the gun pointed.
            gun.transform.localRotation = Quaternion.Euler(-90f, 90f, 0f);
            rig.Frame();
            Assert.Equal(0f, Assert.Single(rig.Pings(false)).x, 3);
            // While the gun is mounted but not held, sweeps still draw yet stay silent. Grabbing
            // the gun makes them audible.
            Assert.False(rig.Display.Audible);
            Assert.Empty(SM.Played);
            rig.Grab(gun);
            rig.Frame();
            Assert.True(rig.Display.Audible);
        }

        [Fact]
        public void TheGrabZonesFitTheBaseAndTheHeadsPose()
        {
            var rig = new SensorRig(false);
            // Shut, the head lies back over the base: see SensorRig's layout.
            Assert.Equal(0.08f, rig.Sensor.GrabBox.size.x, 4);
            Assert.Equal(0.052f, rig.Sensor.GrabBox.size.y, 4);
            Assert.Equal(0.101f, rig.Sensor.GrabBox.size.z, 4);
            Assert.Equal(0.018f, rig.Sensor.GrabBox.center.y, 4);
            Assert.Equal(-0.0125f, rig.Sensor.GrabBox.center.z, 4);
            Assert.Equal(rig.Sensor.GrabBox.size, rig.Sensor.InterfaceBox.size);

            rig.Grab(rig.Sensor);
            rig.PressFold();
            rig.Play(0.4f);
            // Once open, the grab box's height changes and both boxes share one center.
            Assert.NotEqual(0.052f, rig.Sensor.GrabBox.size.y, 3);
            Assert.Equal(rig.Sensor.GrabBox.center, rig.Sensor.InterfaceBox.center);
        }

        [Fact]
        public void TheRailSoundsAreBorrowedFromTheDonor()
        {
            var rig = new SensorRig(true);
            // The sensor's attach and detach events are the donor item's own objects, looked up in
            // IM.OD under AttachSoundDonor.
            var donor = IM.OD[HeartbeatSensor.AttachSoundDonor].GetGameObject().GetComponent<FVRFireArmAttachment>();
            Assert.Same(donor.AudClipAttach, rig.Sensor.AudClipAttach);
            Assert.Same(donor.AudClipDettach, rig.Sensor.AudClipDettach);
        }

        [Fact]
        public void PreviewDrawsPingsAtTheGivenOffsets()
        {
            var rig = new SensorRig(true);
            rig.Display.PreviewPings(new[] { new Vector2(0f, 10f) }, new[] { new Vector2(0f, 20f) }, 0.5f);
            Assert.True(rig.Display.OverlayRenderer.enabled);
            // Preview offsets go through the same mapping as live targets: 10 m gives -0.124 and
            // 20 m gives -0.37 + 0.492 = 0.122.
            Assert.Equal(-0.37f + 10f / 40.64f, Assert.Single(rig.Pings(false)).y, 3);
            Assert.Equal(-0.37f + 20f / 40.64f, Assert.Single(rig.Pings(true)).y, 3);
            // Six indices make two triangles, the quad of a single ping.
            Assert.Equal(6, rig.Display.Overlay.sharedMesh.GetTriangles(1).Length);
        }
    }
}
