/*
 * Callbacks a Nanoleaf preset client receives: the preset list, the current preset for scene and
 * audio-reactive modes, and an acknowledgement for each preset command (copy, remove, update,
 * switch, reset, rename), each wrapping its payload in MANAGED_COMMAND_ACK.
 */
using QECommon.Nanoleaf;


namespace QECommon.Feature
{
    internal interface INanoleafPresetFeatureClientListend
    {
        void OnPresetsChanged(in NANOLEAF_PRESET[] valueList);
        void OnSceneCurrentPresetChanged(in STRING value);
        void OnAudioReactiveCurrentPresetChanged(in STRING value);
        void OnCopyPresetAck(in MANAGED_COMMAND_ACK<PRESET_COPY<NANOLEAF_PRESET>> value);
        void OnRemovePresetAck(in MANAGED_COMMAND_ACK<STRING> value);
        void OnUpdatePresetAck(in MANAGED_COMMAND_ACK<NANOLEAF_PRESET> value);
        void OnSwitchPresetAck(in MANAGED_COMMAND_ACK<STRING> value);
        void OnResetPresetAck(in MANAGED_COMMAND_ACK<NANOLEAF_PRESET> value);
        void OnRenamePresetAck(in MANAGED_COMMAND_ACK<PRESET_RENAME> value);
    }

}
