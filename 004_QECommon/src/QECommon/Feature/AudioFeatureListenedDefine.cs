/*
 * Audio feature listener contracts: spectrum updates, spatial sound settings for two separate
 * families (AE and HX), and surround interfaces that extend each family's spatial interface with
 * recenter and head tracking callbacks.
 */
using QESE;

namespace QECommon.Feature
{
    public interface IAudioSpectrumListened
    {
        void OnAudioSpectrumChanged(in AUDIO_SPECTRUM value);
    }

    public interface IAESpatialFeatureListend
    {
        void OnSpatialSoundTypeChanged(in AE_SPATIAL_SOUND_TYPE value);

        void OnSceneChanged(in AE_SCENE_TYPE value);
    }

    public interface IAESurroundSoundListened : IAESpatialFeatureListend
    {
        void OnRecenterExecuted();

        void OnHeadTrackingDataChanged(in HEAD_TRACKING_DATA value);

        void OnHeadTrackerStateChanged(in byte value);
    }

    public interface IHXSpatialSoundListened
    {
        void OnSpatialSoundTypeChanged(in HX_SPATIAL_SOUND_TYPE value);

        void OnHeadSizeDataChanged(in HX_HEAD_SIZE_DATA value);

        void OnRoomTypeChanged(in HX_ROOM_TYPE value);
    }

    /// <summary>
    /// Shares the OnRecenterExecuted and OnHeadTrackingDataChanged signatures with
    /// IAESurroundSoundListened, so a class implementing both serves each of them with one method.
    /// </summary>
    public interface ISurroundSoundListened : IHXSpatialSoundListened
    {
        void OnRecenterExecuted();

        void OnHeadTrackingDataChanged(in HEAD_TRACKING_DATA value);

        void OnCalibrationUsageChanged(in HX_CALIBRATION_USAGE value);

        void OnCalibrationFileChanged(in HX_CALIBRATION_FILE value);
    }
}
