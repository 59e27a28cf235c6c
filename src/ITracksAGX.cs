/*
 * Reads the left and right track inputs and sets both in one call.
 */
namespace VehicleDynamics.AGX
{
    public interface ITracksAGX
    {
        float LeftTrackInput { get; }
        float RightTrackInput { get; }

        void SetTracksDirectionAndClutch(float leftValue, float rightValue);
    }
}
