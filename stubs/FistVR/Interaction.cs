// Stand-in for the game: its grabbable objects, rail attachments and mounts, and the hand that
// holds them, with the hand's input set by whoever drives it. Only what the sensor, the example
// and the tests call.
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
    public class FVRInteractiveObject : MonoBehaviour
    {
        public bool IsHeld { get; private set; }

        public virtual void Awake()
        {
        }

        public virtual void BeginInteraction(FVRViveHand hand)
        {
            IsHeld = true;
        }

        public virtual void UpdateInteraction(FVRViveHand hand)
        {
        }

        public virtual void EndInteraction(FVRViveHand hand)
        {
            IsHeld = false;
        }

        /// <summary>Called by the game every frame.</summary>
        public virtual void FVRUpdate()
        {
        }
    }

    public class FVRPhysicalObject : FVRInteractiveObject
    {
        /// <summary>Follows the mounts down to the object at the root of the chain.</summary>
        public FVRPhysicalObject GetRootObject()
        {
            FVRPhysicalObject obj = this;
            var attachment = obj as FVRFireArmAttachment;
            while (attachment != null && attachment.curMount != null && attachment.curMount.Parent != null)
            {
                obj = attachment.curMount.Parent;
                attachment = obj as FVRFireArmAttachment;
            }
            return obj;
        }
    }

    public class FVRFireArmAttachment : FVRPhysicalObject
    {
        /// <summary>The mount it is on, or null.</summary>
        public FVRFireArmAttachmentMount curMount;
        public AudioEvent AudClipAttach;
        public AudioEvent AudClipDettach;
    }

    public class FVRFireArmAttachmentInterface : FVRInteractiveObject
    {
        public FVRFireArmAttachment Attachment;
    }

    public class FVRFireArmAttachmentMount : MonoBehaviour
    {
        /// <summary>The object the mount is on.</summary>
        public FVRPhysicalObject Parent;
    }

    public class FVRViveHand
    {
        public HandInput Input = new HandInput();
        public bool IsInStreamlinedMode;
        public HandBuzzer Buzzer = new HandBuzzer();

        /// <summary>Each buzz played, in order, since nothing can be felt here.</summary>
        public readonly List<string> Buzzes = new List<string>();

        public void Buzz(string profile)
        {
            Buzzes.Add(profile);
        }

        public class HandInput
        {
            public Vector3 FilteredRight = Vector3.right;
            public Vector3 FilteredUp = Vector3.up;
            public Vector3 FilteredForward = Vector3.forward;
            public bool BYButtonDown;
            public bool TouchpadDown;
            public Vector2 TouchpadAxes;
        }

        public class HandBuzzer
        {
            public string Buzz_OnHoverInteractive = "OnHoverInteractive";
        }
    }
}
