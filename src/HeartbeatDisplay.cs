using System.Collections.Generic;
using UnityEngine;
using FistVR;

namespace MW2HeartbeatSensor
{
    /// <summary>
    /// The motion sensor's screen: the radar display and its sounds, on a plane
    /// built in MW2's own dvar units.
    ///
    /// Width lies across the sensor and distance runs ahead along the level forward
    /// direction; the sensor itself sits at Center on the screen.
    /// </summary>
    public class HeartbeatDisplay : MonoBehaviour
    {
        [Tooltip("Where the sweep starts from: the sensor")]
        public Transform Reference;
        [Tooltip("Whose forward is ahead on the screen: set each frame by HeartbeatSensor to the gun it is on (the sensor may sit either way round), else the sensor")]
        public Transform Heading;

        public MeshFilter Overlay;
        public MeshRenderer OverlayRenderer;

        [Header("Screen (local metres: +X right, +Y up, seen from -Z)")]
        public float Width = 0.0556f;
        public float Height = 0.0411f;

        [Tooltip("The glass under the display, dimmed when the screen is off")]
        public Renderer Glass;
        public float GlassOff = 0.35f;

        [Header("MW2 motionTracker dvars (iw4sp.exe defaults, inches as metres)")]
        public float Range = 40.64f;
        public float SweepInterval = 3f;
        public float SweepSpeed = 50.8f;
        public float SweepAngle = 90f;
        public float PingFadeTime = 3f;
        public float PingSize = 0.2f;

        public Vector2 Center = new Vector2(0f, -0.37f);

        [Tooltip("MW2 fades the screen in and out over 500 ms")]
        public float PowerFadeTime = 0.5f;

        [Header("Sounds")]
        [Tooltip("MW2 only plays the tracker for the weapon in hand: set by HeartbeatSensor while it, or its gun, is held")]
        public bool Audible;
        public float PitchBase = 1f;
        public float PitchNearby = 2f;
        public float PitchAddPerEnemy = 0f;
        public AudioEvent AudEvent_Ping = new AudioEvent();
        public AudioEvent AudEvent_Pong = new AudioEvent();

        private readonly List<Ping> m_pings = new List<Ping>();
        private readonly List<Tracked> m_tracked = new List<Tracked>();
        private readonly Stack<Tracked> m_trackedPool = new Stack<Tracked>();

        private readonly List<Vector3> m_v = new List<Vector3>();
        private readonly List<Vector2> m_uv = new List<Vector2>();
        private readonly List<Color> m_c = new List<Color>();
        // Background, sweep, enemy ping, friendly ping: a submesh each.
        private readonly List<int>[] m_tris = { new List<int>(), new List<int>(), new List<int>(), new List<int>() };

        private Mesh m_mesh;
        private MaterialPropertyBlock m_block;
        private static int s_brightnessId = -1;
        private float m_power;
        // Whether the picture is drawn turned half round (see UpdateFlip).
        private bool m_flipped;

        private const int SubBackground = 0;
        private const int SubSweep = 1;
        private const int SubEnemy = 2;
        private const int SubFriendly = 3;

        public bool IsPowered { get { return m_powered; } }
        private bool m_powered;
        private float m_sweepTime;
        private bool m_sweeping;

        private void Awake()
        {
            m_mesh = new Mesh();
            m_mesh.name = "HeartbeatDisplay";
            m_mesh.MarkDynamic();
            Overlay.sharedMesh = m_mesh;

            m_block = new MaterialPropertyBlock();
            if (s_brightnessId < 0) s_brightnessId = Shader.PropertyToID("_Brightness");
            SetGlass(0f);

            OverlayRenderer.enabled = false;
        }

        // Instant skips the fade: the display goes straight on or off.
        public void SetPowered(bool on, bool instant)
        {
            // Only the off-to-on change resets; powering on while already on leaves the running
            // sweep alone.
            if (on && !m_powered)
            {
                // The sweep starts afresh each time the sensor is turned back on.
                m_sweepTime = 0f;
                m_sweeping = false;
                m_pings.Clear();
            }

            m_powered = on;
            // Otherwise m_power is left for Update to fade.
            if (instant) m_power = on ? 1f : 0f;
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            // A full fade takes PowerFadeTime either way: at 0.5 s, power moves 0.02 in a 10 ms
            // frame.
            m_power = Mathf.MoveTowards(m_power, m_powered ? 1f : 0f, dt / PowerFadeTime);
            SetGlass(m_power);

            // The overlay stays drawn through the fade-out and is hidden only once power reaches
            // zero while off.
            if (m_power <= 0f && !m_powered)
            {
                if (OverlayRenderer.enabled) OverlayRenderer.enabled = false;
                return;
            }
            if (!OverlayRenderer.enabled) OverlayRenderer.enabled = true;

            // Unpowered, no sweep runs, but existing pings keep fading and are drawn.
            if (m_powered)
            {
                m_sweepTime += dt;
                if (!m_sweeping || m_sweepTime >= SweepInterval)
                {
                    // The overshoot carries into the next sweep so sweeps stay SweepInterval
                    // apart: 3.02 s with a 3 s interval restarts at 0.02 s. The first sweep after
                    // power-on starts at 0.
                    m_sweepTime = m_sweeping ? m_sweepTime % SweepInterval : 0f;
                    StartSweep();
                }

                // The radius grows at SweepSpeed metres a second: at the defaults it reaches Range
                // (40.64) after 0.8 s.
                Detect(m_sweepTime * SweepSpeed);
            }

            for (int i = m_pings.Count - 1; i >= 0; i--)
            {
                // Pings live for PingFadeTime, the span over which Draw fades them from full to
                // zero.
                if (Time.time - m_pings[i].Time > PingFadeTime) m_pings.RemoveAt(i);
            }

            Draw();
        }

        /// <summary>
        /// Starts a sweep: plays the ping and takes a fresh list of targets to check.
        /// </summary>
        private void StartSweep()
        {
            m_sweeping = true;

            if (Audible) SM.PlayCoreSound(FVRPooledAudioType.UIChirp, AudEvent_Ping, transform.position);

            // Tracked entries are recycled through the pool instead of being allocated afresh each
            // sweep.
            foreach (var t in m_tracked) m_trackedPool.Push(t);
            m_tracked.Clear();
            // The target list is fixed when the sweep starts; targets that appear mid-sweep wait
            // for the next one.
            foreach (var thing in HeartbeatTargets.Scan())
            {
                var t = m_trackedPool.Count > 0 ? m_trackedPool.Pop() : new Tracked();
                t.Thing = thing;
                t.Done = false;
                m_tracked.Add(t);
            }
        }

        /// <summary>
        /// Marks each target once the sweep's radius reaches it, adding a ping where
        /// it was found if it lies on the screen.
        /// </summary>
        private void Detect(float radius)
        {
            // Counted at most once per frame, at the first audible enemy and after its own ping is
            // added; later enemies in the same frame reuse it.
            int enemies = -1;
            foreach (var t in m_tracked)
            {
                // Each target is resolved at most once per sweep.
                if (t.Done) continue;

                if (!HeartbeatTargets.IsAlive(t.Thing))
                {
                    t.Done = true;
                    continue;
                }

                Vector3 pos = HeartbeatTargets.Position(t.Thing);
                float dist, angle;
                Vector2 screen = Project(pos, out dist, out angle);
                // Not reached yet: checked again next frame with a larger radius.
                if (dist > radius) continue;

                // Resolved even when off screen or outside SweepAngle, so it is not pinged later
                // in this sweep.
                t.Done = true;
                if (!OnScreen(screen) || Mathf.Abs(angle) > SweepAngle) continue;

                bool friendly = HeartbeatTargets.IsFriendly(t.Thing);
                // The world position is kept, so Draw re-projects the blip as the sensor moves,
                // but the target's later movement is not followed.
                m_pings.Add(new Ping { Pos = pos, Time = Time.time, Friendly = friendly });

                // Friendlies are pinged silently.
                if (!friendly && Audible)
                {
                    if (enemies < 0) enemies = CountEnemiesShown();
                    Pong(dist, enemies);
                }
            }
        }

        /// <summary>
        /// The contact sound: pitched up for nearer contacts, plus PitchAddPerEnemy per
        /// extra enemy shown.
        /// </summary>
        private void Pong(float dist, int enemies)
        {
            // farthest is the distance in metres to the screen corner farthest from Center. At the
            // defaults: aspect ≈ 1.353, farR ≈ 0.676, farC = 0.87, so about 1.102 × 40.64 ≈ 44.8
            // m.
            float aspect = Width / Height;
            float farR = (0.5f + Mathf.Abs(Center.x)) * aspect;
            float farC = 0.5f + Mathf.Abs(Center.y);
            float farthest = Mathf.Sqrt(farR * farR + farC * farC) * Range;
            float near = Mathf.Clamp01(dist / farthest);

            // A contact at the sensor plays at PitchNearby (2) and one at the farthest corner at
            // PitchBase (1). At the default PitchAddPerEnemy of 0 the enemy count has no effect.
            float pitch = Mathf.Lerp(PitchNearby, PitchBase, near) * (1f + Mathf.Max(0, (enemies - 1)) * PitchAddPerEnemy);

            // Both ends of the event's pitch range are scaled by pitch.
            SM.PlayCoreSoundOverrides(FVRPooledAudioType.UIChirp, AudEvent_Pong, transform.position, AudEvent_Pong.VolumeRange, AudEvent_Pong.PitchRange * pitch);
        }

        /// <summary>
        /// 1 + the enemy pings currently on screen, friendlies not counted.
        /// </summary>
        private int CountEnemiesShown()
        {
            int n = 0;
            foreach (var p in m_pings)
            {
                if (!p.Friendly) n++;
            }
            return n + 1;
        }

        /// <summary>
        /// Where a world position falls on the screen, in display units with the
        /// screen spanning -0.5 to 0.5.
        /// </summary>
        private Vector2 Project(Vector3 world, out float dist, out float angle)
        {
            Vector3 fwd = LevelForward();
            Vector3 right = Vector3.Cross(Vector3.up, fwd);

            Vector3 rel = world - Reference.position;
            float lateral = Vector3.Dot(rel, right);
            float ahead = Vector3.Dot(rel, fwd);
            // Height is ignored: distance and angle are measured in the horizontal plane.
            dist = Mathf.Sqrt(lateral * lateral + ahead * ahead);
            // 0° is straight ahead, ±90° either side and ±180° behind; right is positive.
            angle = Mathf.Atan2(lateral, ahead) * Mathf.Rad2Deg;

            float aspect = Width / Height;
            // Ahead is scaled by Range and across by Range × aspect, so a metre spans the same
            // length both ways. At the defaults a target 10 m ahead sits at y ≈ -0.124, and the
            // screen reaches about 35.4 m ahead and 27.5 m to each side.
            return new Vector2(Center.x + (lateral / (Range * aspect)), Center.y + (ahead / Range));
        }

        /// <summary>
        /// Ahead as a horizontal direction, off Heading when it is set or off
        /// Reference otherwise. Falls back to its up or down axis when it points at
        /// the zenith or nadir.
        /// </summary>
        private Vector3 LevelForward()
        {
            Transform h = Heading != null ? Heading : Reference;
            Vector3 fwd = h.forward;
            fwd.y = 0f;
            // A horizontal part under 0.1 long, within about 6° of vertical, is too short to give
            // a steady direction.
            if (fwd.sqrMagnitude < 0.01f)
            {
                fwd = h.forward.y > 0f ? -h.up : h.up;
                fwd.y = 0f;
            }
            return fwd.normalized;
        }

        private static bool OnScreen(Vector2 s)
        {
            return s.x >= -0.5f && s.x <= 0.5f && s.y >= -0.5f && s.y <= 0.5f;
        }

        /// <summary>
        /// Turns the picture over when the display's up points away from world up and
        /// ahead, so it stays the right way up; the band around level keeps it from
        /// flickering.
        /// </summary>
        private void UpdateFlip()
        {
            // want lies halfway between level ahead and world up.
            Vector3 want = (LevelForward() + Vector3.up).normalized;
            float d = Vector3.Dot(transform.up, want);
            // Hysteresis: it flips on below -0.15 and back above 0.15, so a display held near the
            // threshold does not flip every frame.
            if (!m_flipped ? d < -0.15f : d > 0.15f) m_flipped = !m_flipped;
        }

        private void Draw()
        {
            m_v.Clear();
            m_uv.Clear();
            m_c.Clear();
            for (int i = 0; i < m_tris.Length; i++) m_tris[i].Clear();
            UpdateFlip();

            var w = new Color(1f, 1f, 1f, m_power);

            Quad(SubBackground, new Rect(-0.5f, -0.5f, 1f, 1f), w);

            if (m_sweeping)
            {
                // The radius in screen units; across, it is divided by aspect to match Project.
                float r = (m_sweepTime * SweepSpeed) / Range;
                float aspect = Width / Height;
                // Covers only the half ahead of Center, from Center.y up to the radius.
                Quad(SubSweep, new Rect(Center.x - (r / aspect), Center.y, 2f * r / aspect, r), w);
            }

            // Scaled by Height / Width so the blip is square in metres: at the defaults, 0.2 ×
            // 0.0411 ≈ 8.2 mm a side.
            float wBar = PingSize * Height / Width;

            for (int i = 0; i < m_pings.Count; i++)
            {
                var p = m_pings[i];
                float dist, angle;
                Vector2 s = Project(p.Pos, out dist, out angle);
                // A ping that the turning sensor moves outside SweepAngle is hidden but kept until
                // it fades.
                if (Mathf.Abs(angle) > SweepAngle) continue;

                // Alpha runs from 1 at detection to 0 at PingFadeTime, scaled by the screen's
                // power.
                float a = (1f - ((Time.time - p.Time) / PingFadeTime)) * m_power;
                Quad(p.Friendly ? SubFriendly : SubEnemy, new Rect(s.x - wBar / 2f, s.y - PingSize / 2f, wBar, PingSize), new Color(1f, 1f, 1f, a));
            }

            m_mesh.Clear();
            m_mesh.SetVertices(m_v);
            m_mesh.SetUVs(0, m_uv);
            m_mesh.SetColors(m_c);
            m_mesh.subMeshCount = m_tris.Length;
            // Bounds are not computed here; they are set below.
            for (int i = 0; i < m_tris.Length; i++) m_mesh.SetTriangles(m_tris[i], i, false);

            // The flipped picture is turned about the origin, so these bounds cover it too.
            m_mesh.bounds = new Bounds(Vector3.zero, new Vector3(Width, Height, 0.002f));
        }

        /// <summary>The quad is what lies inside the screen.</summary>
        private void Quad(int sub, Rect r, Color c)
        {
            float x0 = Mathf.Max(r.xMin, -0.5f);
            float x1 = Mathf.Min(r.xMax, 0.5f);
            float y0 = Mathf.Max(r.yMin, -0.5f);
            float y1 = Mathf.Min(r.yMax, 0.5f);
            // Fully clipped, zero-area or fully transparent quads add nothing.
            if (x1 <= x0 || y1 <= y0 || c.a <= 0f) return;

            // UVs follow the clip, so a cut blip shows the matching part of its texture: a rect
            // starting at x = -0.6 with width 0.2 is cut at -0.5 and gets u0 = 0.5.
            float u0 = (x0 - r.xMin) / r.width;
            float u1 = (x1 - r.xMin) / r.width;
            float v0 = (y0 - r.yMin) / r.height;
            float v1 = (y1 - r.yMin) / r.height;

            int b = m_v.Count;
            // Turned half round when flipped (see UpdateFlip).
            float s = m_flipped ? -1f : 1f;
            // Display units scaled to local metres; negating both axes turns the quad half round
            // about the centre and keeps its winding.
            m_v.Add(new Vector3(s * x0 * Width, s * y0 * Height, 0f));
            m_v.Add(new Vector3(s * x0 * Width, s * y1 * Height, 0f));
            m_v.Add(new Vector3(s * x1 * Width, s * y1 * Height, 0f));
            m_v.Add(new Vector3(s * x1 * Width, s * y0 * Height, 0f));

            m_uv.Add(new Vector2(u0, v0));
            m_uv.Add(new Vector2(u0, v1));
            m_uv.Add(new Vector2(u1, v1));
            m_uv.Add(new Vector2(u1, v0));

            for (int i = 0; i < 4; i++) m_c.Add(c);

            var t = m_tris[sub];
            t.Add(b);
            t.Add(b + 1);
            t.Add(b + 2);
            t.Add(b);
            t.Add(b + 2);
            t.Add(b + 3);
        }

        /// <summary>The glass, dimmed towards GlassOff while the screen fades out.</summary>
        private void SetGlass(float power)
        {
            // Reading the block first keeps any other values already set on the glass.
            if (Glass == null || m_block == null) return;
            Glass.GetPropertyBlock(m_block);
            m_block.SetFloat(s_brightnessId, Mathf.Lerp(GlassOff, 1f, power));
            Glass.SetPropertyBlock(m_block);
        }

        /// <summary>Mesh test: pings at given offsets (right, ahead) from the sensor.</summary>
        public void PreviewPings(Vector2[] enemies, Vector2[] friends, float sweepTime)
        {
            // Lets the mesh be built before Awake has run.
            if (m_mesh == null) Awake();

            m_powered = true;
            m_power = 1f;
            m_sweeping = true;
            m_sweepTime = sweepTime;
            m_pings.Clear();

            Vector3 fwd = LevelForward();
            Vector3 right = Vector3.Cross(Vector3.up, fwd);
            foreach (var s in enemies)
            {
                // Offsets in metres along level right and ahead; stamped now, so the pings draw
                // fully opaque.
                m_pings.Add(new Ping { Pos = Reference.position + (right * s.x) + (fwd * s.y), Time = Time.time, Friendly = false });
            }
            foreach (var s in friends)
            {
                m_pings.Add(new Ping { Pos = Reference.position + (right * s.x) + (fwd * s.y), Time = Time.time, Friendly = true });
            }

            SetGlass(1f);
            OverlayRenderer.enabled = true;
            Draw();
        }

        private class Ping
        {
            public Vector3 Pos;
            public float Time;
            public bool Friendly;
        }

        private class Tracked
        {
            public Component Thing;
            public bool Done;
        }
    }
}
