/*
 * Runs a console walk-through of the sensor. It reads targets from the arguments, or uses three
 * defaults, and places them in the scene. It then drives a SensorRig through being held and
 * opened, a sweep, a head twist and a release, and prints a report after each step. Report reads
 * the fold state, tilt, arm pose and screen power from the rig, lists the drawn pings, and prints
 * only the sounds and hand buzzes that came after its previous call. The reports therefore have to
 * follow the steps in order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using FistVR;
using UnityEngine;

namespace MW2HeartbeatSensor.Example
{
    /// <summary>
    /// The start: a hand takes the shut sensor, folds it open and holds it through
    /// a sweep, then grips the head and twists it by a click. Targets are X,Z,IFF
    /// (metres right and ahead of the sensor); the player's IFF is 0.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Index into SM.Played of the first sound not yet printed. Report advances it, so each
        /// report shows only the sounds from the step just run.
        /// </summary>
        private static int s_heard;

        public static void Main(string[] args)
        {
            // false gives a shut sensor, as the tests bear out: a rig built with false opens on
            // its first fold press, and one built with true closes.
            var rig = new SensorRig(false);
            // The defaults are an enemy 10 m ahead, a friendly 6 m right and 12 m ahead, and an
            // enemy 10 m behind. Any arguments replace all three. Each must read "x,z,iff", or the
            // parsing or p[2] throws.
            var targets = args.Length > 0 ? args : new[] { "0,10,1", "6,12,0", "0,-10,1" };
            foreach (var arg in targets)
            {
                var p = arg.Split(',');
                // The invariant culture makes "0.5" parse the same whatever the machine's locale.
                float x = float.Parse(p[0], CultureInfo.InvariantCulture);
                float z = float.Parse(p[1], CultureInfo.InvariantCulture);
                int iff = int.Parse(p[2], CultureInfo.InvariantCulture);
                // AddSosig is static, so targets are added to the scene rather than to this rig.
                SensorRig.AddSosig(x, z, iff);
                Console.WriteLine("sosig {0} m right, {1} m ahead: {2}", x, z, iff == 0 ? "friendly" : "enemy");
            }
            Report(rig, "built shut");

            // The hand has to hold the sensor first, because the fold press is read from the
            // holding hand.
            rig.Grab(rig.Sensor);
            rig.PressFold();
            rig.Play(0.1f);
            Report(rig, "held, the fold pressed, 0.1 s on");

            rig.Play(1f);
            Report(rig, "held through a sweep, 1 s");

            rig.Release();
            rig.Grab(rig.Interface);
            // Five turns of 2 degrees add up to 10. In the tests, that same total takes the tilt
            // one click, from 30 to 15.
            for (int i = 0; i < 5; i++) rig.TurnHand(2f);
            Report(rig, "let go, then the head gripped and the hand turned 10 degrees");

            rig.Release();
            rig.Play(0.1f);
            Report(rig, "let go");
        }

        private static void Report(SensorRig rig, string step)
        {
            var s = rig.Sensor;
            Vector2 pose = rig.Pose();
            Console.WriteLine("== " + step);
            Console.WriteLine("   pose: {0}, Tilt {1}, RotY {2}, RotZ {3}; screen {4}", s.IsOpen ? "open" : "shut", s.Tilt,
                Mathf.Round(pose.x) + 0f, Mathf.Round(pose.y) + 0f, rig.Display.IsPowered ? "on" : "off");

            var pings = new List<string>();
            foreach (var p in rig.Pings(false)) pings.Add("enemy at " + p);
            foreach (var p in rig.Pings(true)) pings.Add("friendly at " + p);
            Console.WriteLine("   pings: " + (pings.Count > 0 ? string.Join(", ", pings) : "none"));

            var sounds = new List<string>();
            for (; s_heard < SM.Played.Count; s_heard++)
            {
                var played = SM.Played[s_heard];
                // Only the first clip's name and the low end of the pitch range are shown.
                sounds.Add(string.Format("{0} (pitch {1:0.00})", played.Event.Clips[0].name, played.PitchRange.x));
            }
            Console.WriteLine("   sounds: " + (sounds.Count > 0 ? string.Join(", ", sounds) : "none"));
            if (rig.Hand.Buzzes.Count > 0) Console.WriteLine("   buzzes: " + string.Join(", ", rig.Hand.Buzzes));
            // Buzzes are cleared on each report, whereas SM.Played is kept and skipped past by
            // index.
            rig.Hand.Buzzes.Clear();
        }
    }
}
