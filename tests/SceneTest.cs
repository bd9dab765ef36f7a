using System.Linq;
using FistVR;
using MW2HeartbeatSensor.Example;
using UnityEngine;
using Xunit;

// The stand-ins hold static state (time, sounds, the scene), so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MW2HeartbeatSensor.Tests
{
    /// <summary>Each test starts with no sounds heard and no live sosigs left from another.</summary>
    public abstract class SceneTest
    {
        protected SceneTest()
        {
            SM.Played.Clear();
            foreach (var s in Object.FindObjectsOfType<Sosig>()) s.BodyState = Sosig.SosigBodyState.Dead;
        }

        protected static SM.Sound[] Heard(AudioEvent e)
        {
            return SM.Played.Where(p => p.Event == e).ToArray();
        }

        protected static float Glass(SensorRig rig)
        {
            var block = new MaterialPropertyBlock();
            rig.Display.Glass.GetPropertyBlock(block);
            return block.GetFloat(Shader.PropertyToID("_Brightness"));
        }
    }
}
