using FistVR;
using UnityEngine;

namespace MW2HeartbeatSensor
{
    /// <summary>
    /// MW2's motion sensor as a rail attachment, with a folding arm to the head
    /// that holds the radar display. The arm folds open and shut along keyed
    /// animation curves, and the open head can be twisted about the arm.
    /// </summary>
    public class HeartbeatSensor : FVRFireArmAttachment
    {
        [Header("Heartbeat Sensor")]
        public Transform RotY;
        public Transform RotZ;
        public Transform Head;
        public HeartbeatDisplay Display;

        [Header("Grab zones fitted to the pose")]
        public BoxCollider GrabBox;
        public BoxCollider InterfaceBox;
        [Tooltip("Clamp and arm, in root space")]
        public Bounds BaseBounds;
        [Tooltip("The head, in Head's space")]
        public Bounds HeadBounds;

        public bool IsOpen = true;

        /// <summary>The attachment whose rail clicks are borrowed.</summary>
        public const string AttachSoundDonor = "MagnifierGamepoint3x";

        [Tooltip("How far the open head is turned about the arm (MW2 degrees, + tips the screen's top forward); the user twists it in TiltStep clicks")]
        public float Tilt = 30f;
        public float TiltStep = 15f;

        [Header("MW2's fold animations, from their first moving frame (s, MW2 degrees)")]
        public float[] OpenTimes = new float[0];
        public float[] OpenRotY = new float[0];
        public float[] OpenRotZ = new float[0];

        public float[] CloseTimes = new float[0];
        public float[] CloseRotY = new float[0];
        public float[] CloseRotZ = new float[0];

        [Tooltip("The screen lights once the head has swung out (s into the open animation)")]
        public float PowerOnTime = 0.167f;

        /// <summary>Margin added around the fitted grab zones on each side.</summary>
        public float GrabPadding = 0.008f;

        public AudioEvent AudEvent_Open = new AudioEvent();
        public AudioEvent AudEvent_Close = new AudioEvent();
        private float m_y;
        private float m_z;
        private float m_fromY;
        private float m_fromZ;
        private float m_blendStart;
        // Screen stays dark until the head has swung out (PowerOnTime).
        private bool m_powerPending;
        private const float BlendTime = 0.08f;
        private float m_time = -1f;

        public override void Awake()
        {
            base.Awake();
            BorrowAttachSounds();
            Tilt = SnapTilt(Tilt);
            // The fold arrays must not be empty: the rest pose is the last key of the open or
            // close animation, with no turn when shut.
            if (IsOpen) SetPose(Tilt, OpenRotZ[OpenRotZ.Length - 1]);
            else SetPose(0f, CloseRotZ[CloseRotZ.Length - 1]);
            // Instant, so a sensor spawned open shows its screen without fading in.
            if (Display != null) Display.SetPowered(IsOpen, true);
        }

        public override void UpdateInteraction(FVRViveHand hand)
        {
            base.UpdateInteraction(hand);
            if (FoldPressed(hand)) ToggleFold();
        }

        /// <summary>The fold input: B/Y in streamlined mode, else a press on the
        /// touchpad's top.</summary>
        public static bool FoldPressed(FVRViveHand hand)
        {
            // Otherwise the touchpad must be pressed more than 0.25 from centre, within 45° of
            // straight up.
            if (hand.IsInStreamlinedMode) return hand.Input.BYButtonDown;
            return hand.Input.TouchpadDown
                && hand.Input.TouchpadAxes.magnitude > 0.25f
                && Vector2.Angle(hand.Input.TouchpadAxes, Vector2.up) <= 45f;
        }

        public void ToggleFold()
        {
            IsOpen = !IsOpen;
            SM.PlayCoreSound(FVRPooledAudioType.UIChirp, IsOpen ? AudEvent_Open : AudEvent_Close, Head.position);

            float[] times = IsOpen ? OpenTimes : CloseTimes;
            float[] rotZ = IsOpen ? OpenRotZ : CloseRotZ;

            // Resume from the point of the new animation nearest the current pose,
            // so reversing mid-swing carries on with no lurch.
            float best = 0f;
            float bestErr = float.MaxValue;
            float end = times[times.Length - 1];
            // 61 samples over the animation: for a 0.6 s animation, one every 10 ms.
            for (int i = 0; i <= 60; i++)
            {
                float t = end * i / 60f;
                float err = Mathf.Abs(CurveY(IsOpen, t) - m_y) + Mathf.Abs(Sample(times, rotZ, t) - m_z);
                // The 0.01 margin keeps the earliest of near-equal matches.
                if (err < bestErr - 0.01f)
                {
                    bestErr = err;
                    best = t;
                }
            }
            // Playback resumes at the match, and the blend is timed from there, so k starts at 0
            // on the current pose.
            m_time = best;
            m_fromY = m_y;
            m_fromZ = m_z;
            m_blendStart = best;
            // Opening lights the screen once playback passes PowerOnTime; resuming past it lights
            // it on the next frame.
            m_powerPending = IsOpen;

            // The sensor stops the moment it is turned off.
            if (!IsOpen && Display != null) Display.SetPowered(false, false);
        }

        public override void FVRUpdate()
        {
            base.FVRUpdate();

            if (Display != null)
            {
                // Set every frame before the early return, so sound and heading follow holding and
                // mounting even while no fold plays.
                Display.Audible = IsInUse();
                Display.Heading = HeadingTransform();
            }

            // A negative m_time means no fold is playing.
            if (m_time < 0f) return;

            m_time += Time.deltaTime;

            float[] times = IsOpen ? OpenTimes : CloseTimes;

            float curY = CurveY(IsOpen, m_time);
            float curZ = Sample(times, IsOpen ? OpenRotZ : CloseRotZ, m_time);

            // A short blend from the pose the animation started from.
            float k = Mathf.Clamp01((m_time - m_blendStart) / BlendTime);
            SetPose(Mathf.Lerp(m_fromY, curY, k), Mathf.Lerp(m_fromZ, curZ, k));

            if (m_powerPending && m_time >= PowerOnTime)
            {
                m_powerPending = false;
                if (Display != null) Display.SetPowered(true, false);
            }

            // Playback stops at the last key, leaving the pose on its final values.
            if (m_time >= times[times.Length - 1])
            {
                m_time = -1f;
            }
        }

        /// <summary>
        /// The head's turn about the arm during a fold: Tilt scaled by how far the
        /// arm has lifted, with any overshoot past the arm's end carried over.
        /// </summary>
        public float CurveY(bool open, float t)
        {
            // With no tilt the head never turns during a fold.
            if (Mathf.Abs(Tilt) < 0.01f) return 0f;

            if (open)
            {
                float lift = Sample(OpenTimes, OpenRotY, t);
                float top = OpenRotY[OpenRotY.Length - 1];
                // The last OpenRotY key must not be zero. E.g. top 90, Tilt 30: lift 45 gives 15;
                // an overshoot to 95 gives 35, the extra 5 going in Tilt's direction.
                float frac = Mathf.Clamp01(lift / top);
                float past = Mathf.Max(0f, lift - top);
                return (Tilt * frac) + (Tilt > 0f ? past : -past);
            }
            // Starts at Tilt at the first close key and scales with the curve; CloseRotY[0] must
            // not be zero.
            return Tilt * Sample(CloseTimes, CloseRotY, t) / CloseRotY[0];
        }

        /// <summary>
        /// times must be ascending, non-empty and as long as values; outside their span the end
        /// value holds. E.g. times {0, 0.2}, values {0, 90}, t = 0.05 gives 22.5.
        /// </summary>
        public static float Sample(float[] times, float[] values, float t)
        {
            if (t <= times[0]) return values[0];
            for (int i = 1; i < times.Length; i++)
            {
                if (t <= times[i])
                {
                    return Mathf.Lerp(values[i - 1], values[i], Mathf.InverseLerp(times[i - 1], times[i], t));
                }
            }
            return values[values.Length - 1];
        }

        // --- twisting the head about the arm in TiltStep clicks ---

        /// <summary>True while open and either at rest or past the point where the
        /// screen lights.</summary>
        private bool CanTwist { get { return IsOpen && (m_time < 0f || m_time >= PowerOnTime); } }
        private bool m_twisting;
        private float m_twistRaw;
        private int m_twistHandAxis;
        private Vector3 m_twistLast;
        private AudioEvent m_twistClick;

        public void BeginTwist(FVRViveHand hand)
        {
            m_twisting = true;
            m_twistRaw = Tilt;

            var axes = new[] { hand.Input.FilteredRight, hand.Input.FilteredUp, hand.Input.FilteredForward };
            m_twistHandAxis = 0;
            // Picks the hand axis lying most across the sensor's up, so its projection across the
            // arm stays longest.
            for (int i = 1; i < 3; i++)
            {
                if (Mathf.Abs(Vector3.Dot(axes[i], transform.up)) < Mathf.Abs(Vector3.Dot(axes[m_twistHandAxis], transform.up)))
                {
                    m_twistHandAxis = i;
                }
            }
            m_twistLast = AcrossArm(axes[m_twistHandAxis]);
        }

        private Vector3 AcrossArm(Vector3 world)
        {
            // Into the sensor's space, flattened onto the plane across its local up.
            return Vector3.ProjectOnPlane(transform.InverseTransformDirection(world), Vector3.up);
        }

        public void EndTwist()
        {
            m_twisting = false;
        }

        /// <summary>Follows the hand's turn about the arm, in TiltStep clicks.</summary>
        public void UpdateTwist(FVRViveHand hand)
        {
            if (!m_twisting) return;

            Vector3 wind = m_twistHandAxis == 0 ? hand.Input.FilteredRight : m_twistHandAxis == 1 ? hand.Input.FilteredUp : hand.Input.FilteredForward;
            Vector3 cur = AcrossArm(wind);
            Vector3 prev = m_twistLast;
            m_twistLast = cur;

            // The raw angle is resynced to Tilt while the hand axis lies near the up axis or
            // twisting is barred, so no stored turn lands as a jump later.
            if (cur.sqrMagnitude < 0.0001f || prev.sqrMagnitude < 0.0001f || !CanTwist)
            {
                m_twistRaw = Tilt;
                return;
            }

            // The hand's turn about the up axis, signed against it.
            float delta = Mathf.Atan2(Vector3.Dot(Vector3.up, Vector3.Cross(prev, cur)), Vector3.Dot(prev, cur)) * Mathf.Rad2Deg;

            // The hand's turn moves the tilt the opposite way.
            m_twistRaw -= delta;

            float snapped = SnapTilt(m_twistRaw);
            // A click needs the raw angle to round to another step: with 15° steps, more than 7.5°
            // from Tilt.
            if (Mathf.Abs(Mathf.DeltaAngle(snapped, Tilt)) < 0.5f) return;

            Tilt = snapped;
            // And keep the remainder for the next click.
            m_twistRaw = Tilt + Mathf.DeltaAngle(Tilt, m_twistRaw);

            // Straight to the new click rather than easing out of the swing.
            if (m_time >= 0f)
            {
                m_time = -1f;
                // A screen still waiting for PowerOnTime is lit now.
                if (m_powerPending && Display != null) Display.SetPowered(true, false);
                m_powerPending = false;
            }
            SetPose(Tilt, OpenRotZ[OpenRotZ.Length - 1]);
            SM.PlayCoreSound(FVRPooledAudioType.UIChirp, m_twistClick, Head.position);
            hand.Buzz(hand.Buzzer.Buzz_OnHoverInteractive);
        }

        /// <summary>Rounds to the nearest TiltStep, wrapped to -180..180 with -180
        /// given as 180.</summary>
        public float SnapTilt(float deg)
        {
            // A TiltStep of zero or less falls back to 15. E.g. 187 rounds to 180, wraps to -180
            // and is returned as 180; -172 gives -165.
            float step = TiltStep > 0f ? TiltStep : 15f;
            float snapped = Mathf.Round(deg / step) * step;
            snapped = Mathf.Repeat(snapped + 180f, 360f) - 180f;
            return Mathf.Abs(snapped + 180f) < 0.01f ? 180f : snapped;
        }

        /// <summary>Whether anyone is carrying the sensor: held itself, or the gun it is
        /// mounted on is held.</summary>
        public bool IsInUse()
        {
            if (IsHeld) return true;
            // Mounted, the sensor counts as in use while the root object is held.
            if (curMount == null) return false;
            var root = GetRootObject();
            return root != null && root.IsHeld;
        }

        /// <summary>The transform whose forward is ahead on the screen: the root object
        /// the sensor is mounted on, else the sensor itself.</summary>
        public Transform HeadingTransform()
        {
            if (curMount != null)
            {
                var root = GetRootObject();
                // A root that is the sensor itself is treated like no mount.
                if (root != null && root != this) return root.transform;
            }
            return transform;
        }

        public void SetPose(float rotY, float rotZ)
        {
            m_y = rotY;
            m_z = rotZ;

            // Angles go in negated: the Y value about RotY's local Y, the Z value about RotZ's
            // local X.
            RotY.localRotation = Quaternion.Euler(0f, -rotY, 0f);
            RotZ.localRotation = Quaternion.Euler(-rotZ, 0f, 0f);

            // The grab zones are refitted on every pose change.
            FitGrabZones();
        }

        // Fits the grab boxes around the base and the head's current pose.
        private void FitGrabZones()
        {
            if (Head == null) return;

            var bounds = BaseBounds;

            // The head's eight corners, in root space.
            var c = HeadBounds.center;
            var e = HeadBounds.extents;
            for (int i = 0; i < 8; i++)
            {
                // Bits 0, 1 and 2 of i pick the - or + side on X, Y and Z.
                var local = new Vector3(i % 2 == 0 ? -e.x : e.x, (i / 2) % 2 == 0 ? -e.y : e.y, (i / 4) == 0 ? -e.z : e.z);
                // Head space to world, then into the sensor's root space.
                var p = transform.InverseTransformPoint(Head.TransformPoint(c + local));
                bounds.Encapsulate(p);
            }

            // Expand grows the total size, so twice the padding adds GrabPadding on each side.
            bounds.Expand(GrabPadding * 2f);

            foreach (var box in new[] { GrabBox, InterfaceBox })
            {
                if (box == null) continue;
                box.center = bounds.center;
                box.size = bounds.size;
            }
        }

        /// <summary>Takes the rail attach and detach sounds from the donor attachment,
        /// falling back to the fold sounds, and builds the twist click from them.</summary>
        private void BorrowAttachSounds()
        {
            // The donor is looked up once for all sensors; if it is missing then, it is never
            // looked for again.
            if (!s_lookedForDonor)
            {
                s_lookedForDonor = true;
                FVRObject fo;
                if (IM.OD != null && IM.OD.TryGetValue(AttachSoundDonor, out fo) && fo != null)
                {
                    var obj = fo.GetGameObject();
                    var a = obj != null ? obj.GetComponent<FVRFireArmAttachment>() : null;
                    if (a != null)
                    {
                        s_attach = a.AudClipAttach;
                        s_detach = a.AudClipDettach;
                    }
                }
                if (s_attach == null) Debug.LogWarning("[MW2HeartbeatSensor] " + AttachSoundDonor + " not found: the rail clicks are MW2's fold sounds");
            }

            // Without the donor, attaching plays the close sound and detaching the open sound.
            AudClipAttach = HasClips(s_attach) ? s_attach : AudEvent_Close;
            AudClipDettach = HasClips(s_detach) ? s_detach : AudEvent_Open;
            // The click shares the attach clips, played quieter and higher.
            m_twistClick = new AudioEvent
            {
                Clips = AudClipAttach.Clips,
                VolumeRange = new Vector2(0.1f, 0.12f),
                PitchRange = new Vector2(1.5f, 1.6f),
                ClipLengthRange = Vector2.one,
            };
        }

        private static AudioEvent s_attach;
        private static AudioEvent s_detach;
        private static bool s_lookedForDonor;

        private static bool HasClips(AudioEvent e)
        {
            return e != null && e.Clips != null && e.Clips.Count > 0;
        }

    }
}
