using FistVR;

namespace MW2HeartbeatSensor
{
    /// <summary>
    /// The sensor's interface grab: raises and lowers it without letting go, and
    /// twists the head about the arm in TiltStep clicks.
    /// </summary>
    public class HeartbeatSensorInterface : FVRFireArmAttachmentInterface
    {
        private HeartbeatSensor Sensor { get { return Attachment as HeartbeatSensor; } }

        public override void BeginInteraction(FVRViveHand hand)
        {
            base.BeginInteraction(hand);
            // Every grab starts a twist, followed until release.
            if (Sensor != null) Sensor.BeginTwist(hand);
        }

        public override void UpdateInteraction(FVRViveHand hand)
        {
            var sensor = Sensor;
            if (sensor != null)
            {
                // Fold before twist, so a head just set closing gets no click this frame.
                if (HeartbeatSensor.FoldPressed(hand)) sensor.ToggleFold();
                sensor.UpdateTwist(hand);
            }

            base.UpdateInteraction(hand);
        }

        public override void EndInteraction(FVRViveHand hand)
        {
            // Twisting stops before the base lets go.
            if (Sensor != null) Sensor.EndTwist();
            base.EndInteraction(hand);
        }
    }
}
