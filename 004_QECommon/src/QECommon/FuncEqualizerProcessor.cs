/*
 * Sits between a device-side equalizer accessor and the program: a caller binds a getter and a
 * setter for device data, calls Register with the scaler to load the conversion factors, and then
 * Get and Set convert each value through EqualizerConvert with those factors. The category ID
 * lives only in this object: Set records it, Get returns it alongside freshly converted device
 * data, and before any Set it is the enum's default.
 */
namespace QECommon
{
    /// <summary>
    /// Converts the equalizer between the scale of the program (HM_SPEC_EQ) and the scale of the device
    /// (EQUALIZER_DEVICE_DATA) with the product's scaler; the category stays with the program.
    /// </summary>
    public class FuncEqualizerProcessor<_Property>
    {
        public class Service
        {
            private GetResp<EQUALIZER_DEVICE_DATA>? m_pGet;
            private SetResp<EQUALIZER_DEVICE_DATA>? m_pSet;
            private short m_Denominator;
            private short m_Numerator;
            private int m_SyncCategoryIDMinVersion = int.MaxValue;
            private FIRMWARE_VERSION m_FirmwareVersion;
            private EqualizerCategoryType m_CategoryID;

            public void BindGet(GetResp<EQUALIZER_DEVICE_DATA> get) { m_pGet = get; }

            public void UnbindGet() { m_pGet = null; }

            public void BindSet(SetResp<EQUALIZER_DEVICE_DATA> set) { m_pSet = set; }

            public void UnbindSet() { m_pSet = null; }

            /// <summary>
            /// Must run before Get or Set, which convert with the numerator and denominator taken
            /// from the scaler here.
            /// </summary>
            public void Register(in EQUALIZER_SCALER scaler, int syncCategoryIDMinVersion = int.MaxValue)
            {
                m_Denominator = EqualizerConvert.GetScalerDenominator(in scaler);
                m_Numerator = EqualizerConvert.GetScalerNumerator(in scaler);
                m_SyncCategoryIDMinVersion = syncCategoryIDMinVersion;
            }

            /// <summary>
            /// Clears only the firmware version; the bound getter and setter and the scaler factors
            /// stay.
            /// </summary>
            public void Unregister()
            {
                m_FirmwareVersion = default;
            }

            public void OnFirmwareVerisionChanged(in FIRMWARE_VERSION version)
            {
                m_FirmwareVersion = version;
            }

            public HM_SPEC_EQ Get()
            {
                QEDebug.QE.Verify(m_pGet != null);
                var deviceData = m_pGet();
                return new HM_SPEC_EQ
                {
                    Data = EqualizerConvert.FromDevice(in deviceData, m_Denominator, m_Numerator),
                    CategoryID = m_CategoryID,
                };
            }

            /// <summary>
            /// The category is recorded here even though only the converted data reaches the
            /// device.
            /// </summary>
            public void Set(in HM_SPEC_EQ value)
            {
                QEDebug.QE.Verify(m_pSet != null);
                m_CategoryID = value.CategoryID;
                var deviceData = EqualizerConvert.ToDevice(in value.Data, m_Denominator, m_Numerator);
                m_pSet(in deviceData);
            }
        }
    }
}
