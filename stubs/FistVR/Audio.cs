// Stand-in for the game: its sound events and the sound manager, which records each sound played
// where a test or the example can read it, since nothing can be heard here.
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
    public enum FVRPooledAudioType
    {
        UIChirp,
    }

    public class AudioEvent
    {
        public List<AudioClip> Clips = new List<AudioClip>();
        public Vector2 VolumeRange = Vector2.one;
        public Vector2 PitchRange = Vector2.one;
        public Vector2 ClipLengthRange = Vector2.one;
    }

    public static class SM
    {
        public class Sound
        {
            public FVRPooledAudioType Type;
            public AudioEvent Event;
            public Vector3 Position;
            public Vector2 VolumeRange;
            public Vector2 PitchRange;
        }

        /// <summary>Each sound played, in order.</summary>
        public static readonly List<Sound> Played = new List<Sound>();

        public static void PlayCoreSound(FVRPooledAudioType type, AudioEvent e, Vector3 pos)
        {
            PlayCoreSoundOverrides(type, e, pos, e.VolumeRange, e.PitchRange);
        }

        public static void PlayCoreSoundOverrides(FVRPooledAudioType type, AudioEvent e, Vector3 pos, Vector2 volumeRange, Vector2 pitchRange)
        {
            Played.Add(new Sound { Type = type, Event = e, Position = pos, VolumeRange = volumeRange, PitchRange = pitchRange });
        }
    }
}
