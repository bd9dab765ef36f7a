using FistVR;
using UnityEngine;

namespace MW2HeartbeatSensor
{
    /// <summary>
    /// What the sweep can find: every sosig in the scene, friendly when its IFF
    /// is the player's.
    /// </summary>
    public static class HeartbeatTargets
    {
        public static Sosig[] Scan()
        {
            return Object.FindObjectsOfType<Sosig>();
        }

        /// <summary>Still there and not dead.</summary>
        public static bool IsAlive(Component thing)
        {
            var sosig = thing as Sosig;
            return sosig != null && sosig.BodyState != Sosig.SosigBodyState.Dead;
        }

        /// <summary>Where it stands.</summary>
        public static Vector3 Position(Component thing)
        {
            return thing.transform.position;
        }

        public static bool IsFriendly(Component thing)
        {
            return ((Sosig)thing).E.IFFCode == GM.CurrentPlayerBody.GetPlayerIFF();
        }
    }
}
