// Stand-in for the game: its object dictionary, the player and the sosigs the sensor tracks. Only
// what the sensor, the example and the tests call.
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
    public static class IM
    {
        /// <summary>The object dictionary: spawnable objects by their ID.</summary>
        public static Dictionary<string, FVRObject> OD = new Dictionary<string, FVRObject>();
    }

    public class FVRObject
    {
        public GameObject Prefab;

        public GameObject GetGameObject()
        {
            return Prefab;
        }
    }

    public static class GM
    {
        public static FVRPlayerBody CurrentPlayerBody;
    }

    public class FVRPlayerBody
    {
        public int IFF;

        public int GetPlayerIFF()
        {
            return IFF;
        }
    }

    public class Sosig : MonoBehaviour
    {
        public enum SosigBodyState
        {
            InControl,
            Dead,
        }

        public SosigBodyState BodyState;
        public AIEntity E;
    }

    public class AIEntity : MonoBehaviour
    {
        public int IFFCode;
    }
}
