using System.Collections.Generic;
using FistVR;
using UnityEngine;

namespace MW2HeartbeatSensor.Example
{
    /// <summary>
    /// The host's part: lays the sensor out as its prefab does, and plays frames
    /// as Unity and the game do, with a hand that holds what it grabs.
    /// </summary>
    public class SensorRig
    {
        public const float FrameTime = 1f / 90f;

        public readonly HeartbeatSensor Sensor;
        public readonly HeartbeatSensorInterface Interface;
        public readonly FVRViveHand Hand = new FVRViveHand();
        public FVRInteractiveObject Held;

        public HeartbeatDisplay Display { get { return Sensor.Display; } }

        /// <summary>The prefab, shut or open, at the origin facing +Z, then Unity's Awake.</summary>
        public SensorRig(bool open)
        {
            // The player, and the donor of the rail sounds in the object dictionary.
            GM.CurrentPlayerBody = new FVRPlayerBody { IFF = 0 };
            if (!IM.OD.ContainsKey(HeartbeatSensor.AttachSoundDonor))
            {
                var donor = new GameObject(HeartbeatSensor.AttachSoundDonor).AddComponent<FVRFireArmAttachment>();
                donor.AudClipAttach = Sound("RailAttach");
                donor.AudClipDettach = Sound("RailDetach");
                IM.OD[HeartbeatSensor.AttachSoundDonor] = new FVRObject { Prefab = donor.gameObject };
            }

            var root = new GameObject("MW2HeartbeatSensor");
            Sensor = root.AddComponent<HeartbeatSensor>();
            Sensor.IsOpen = open;
            Sensor.GrabBox = root.AddComponent<BoxCollider>();
            Sensor.InterfaceBox = root.AddComponent<BoxCollider>();
            Sensor.BaseBounds = new Bounds(new Vector3(0f, 0.015f, -0.01f), new Vector3(0.03f, 0.03f, 0.08f));
            Sensor.HeadBounds = new Bounds(new Vector3(0f, 0.02f, 0f), new Vector3(0.064f, 0.05f, 0.012f));
            Sensor.RotY = Child(root.transform, "RotY", new Vector3(0f, 0.03f, 0f));
            Sensor.RotZ = Child(Sensor.RotY, "RotZ", Vector3.zero);
            Sensor.Head = Child(Sensor.RotZ, "Head", new Vector3(0f, 0.01f, 0f));

            // MW2's fold keys: the arm lifts with a slight overshoot and settles upright.
            Sensor.OpenTimes = new[] { 0f, 0.1f, 0.2f, 0.3f };
            Sensor.OpenRotY = new[] { 0f, 30f, 95f, 90f };
            Sensor.OpenRotZ = new[] { 90f, 60f, 10f, 0f };
            Sensor.CloseTimes = new[] { 0f, 0.1f, 0.2f, 0.3f };
            Sensor.CloseRotY = new[] { 90f, 60f, 20f, 0f };
            Sensor.CloseRotZ = new[] { 0f, 20f, 70f, 90f };
            Sensor.AudEvent_Open = Sound("Open");
            Sensor.AudEvent_Close = Sound("Close");

            // The screen faces back at the user, seen from -Z.
            var screen = Child(Sensor.Head, "Display", new Vector3(0f, 0.02f, -0.006f)).gameObject;
            Sensor.Display = screen.AddComponent<HeartbeatDisplay>();
            Display.Reference = root.transform;
            Display.Overlay = screen.AddComponent<MeshFilter>();
            Display.OverlayRenderer = screen.AddComponent<MeshRenderer>();
            Display.Glass = Child(Sensor.Head, "Glass", new Vector3(0f, 0.02f, -0.005f)).gameObject.AddComponent<MeshRenderer>();
            Display.AudEvent_Ping = Sound("Ping");
            Display.AudEvent_Pong = Sound("Pong");

            Interface = Child(Sensor.Head, "Interface", Vector3.zero).gameObject.AddComponent<HeartbeatSensorInterface>();
            Interface.Attachment = Sensor;

            foreach (var t in new[] { root.transform, screen.transform, Interface.transform }) t.gameObject.SendMessage("Awake");
        }

        /// <summary>A sosig standing right and ahead of the sensor, in metres.</summary>
        public static Sosig AddSosig(float right, float ahead, int iff)
        {
            var body = new GameObject("Sosig");
            body.transform.position = new Vector3(right, 0f, ahead);
            var sosig = body.AddComponent<Sosig>();
            sosig.E = body.AddComponent<AIEntity>();
            sosig.E.IFFCode = iff;
            return sosig;
        }

        public void Grab(FVRInteractiveObject obj)
        {
            Held = obj;
            obj.BeginInteraction(Hand);
        }

        public void Release()
        {
            Held.EndInteraction(Hand);
            Held = null;
        }

        /// <summary>One frame with the touchpad pressed at its top.</summary>
        public void PressFold()
        {
            Hand.Input.TouchpadDown = true;
            Hand.Input.TouchpadAxes = Vector2.up;
            Frame();
            Hand.Input.TouchpadDown = false;
        }

        /// <summary>Turns the hand about the sensor's up, over one frame.</summary>
        public void TurnHand(float degrees)
        {
            var q = Quaternion.AngleAxis(degrees, Sensor.transform.up);
            Hand.Input.FilteredRight = q * Hand.Input.FilteredRight;
            Hand.Input.FilteredUp = q * Hand.Input.FilteredUp;
            Hand.Input.FilteredForward = q * Hand.Input.FilteredForward;
            Frame();
        }

        public void Play(float seconds)
        {
            for (float t = 0f; t < seconds - 0.0001f; t += FrameTime) Frame();
        }

        /// <summary>One frame in the host's order: the time, the held object, the game's
        /// FVRUpdate, then Unity's Update.</summary>
        public void Frame()
        {
            Time.deltaTime = FrameTime;
            Time.time += FrameTime;
            if (Held != null) Held.UpdateInteraction(Hand);
            Sensor.FVRUpdate();
            Display.gameObject.SendMessage("Update");
        }

        /// <summary>The pose as SetPose took it, read off the transforms: the turn about RotY and
        /// the fold about RotZ, in degrees.</summary>
        public Vector2 Pose()
        {
            Vector3 y = Sensor.RotY.localRotation * Vector3.forward;
            Vector3 z = Sensor.RotZ.localRotation * Vector3.forward;
            return new Vector2(Mathf.Atan2(-y.x, y.z) * Mathf.Rad2Deg, Mathf.Atan2(z.y, z.z) * Mathf.Rad2Deg);
        }

        /// <summary>The enemy or friendly pings drawn, read back from the overlay mesh: each
        /// quad's centre in screen units.</summary>
        public List<Vector2> Pings(bool friendly)
        {
            var pings = new List<Vector2>();
            // Nothing is drawn while the overlay is hidden.
            if (!Display.OverlayRenderer.enabled) return pings;
            var mesh = Display.Overlay.sharedMesh;
            var tris = mesh.GetTriangles(friendly ? 3 : 2);
            for (int i = 0; i < tris.Length; i += 6)
            {
                Vector3 c = (mesh.vertices[tris[i]] + mesh.vertices[tris[i + 2]]) * 0.5f;
                pings.Add(new Vector2(c.x / Display.Width, c.y / Display.Height));
            }
            return pings;
        }

        private static Transform Child(Transform parent, string name, Vector3 localPosition)
        {
            var t = new GameObject(name).transform;
            t.parent = parent;
            t.localPosition = localPosition;
            return t;
        }

        private static AudioEvent Sound(string clip)
        {
            var e = new AudioEvent();
            e.Clips.Add(new AudioClip { name = clip });
            return e;
        }
    }
}
