/*
 * Generic preset client callbacks: the full preset list and the current preset as a STRING.
 */
namespace QECommon.Feature
{
    internal interface IPresetFeatureClientListend<_Property,_ValueType> where _ValueType : struct
    {
        
        void OnPresetsChanged(in _ValueType[] valueList);
        void OnCurrentPresetChanged(in STRING value);
    }

    
}
