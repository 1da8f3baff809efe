using QECommon;
using System.Runtime.CompilerServices;

namespace QEService
{
    /// <summary>
    /// Remote Profile theme information
    /// </summary>
    public class ProductProfile : IProfile
    {
        readonly DeviceProfile m_DeviceProfile;


        public ProductProfile(DeviceProfile deviceProfile)
        {
            m_DeviceProfile = deviceProfile;
            Reference = 1;
        }

        /// <summary>
        /// Record this profile's using count by remote profile.
        /// If reference is 1, it indicates only default proflie not using.
        /// If reference is 2 or others, it indicates someone are using this profile.
        /// </summary>
        public int Reference { get; set; }

        #region Implementation
        /// <summary>
        /// Implement : IProfile.Register()
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Register(in DEVICE_PROFILE_NOTIFY notify)
        {
            m_DeviceProfile.Register(notify);
        }

        /// <summary>
        /// Implement : IProfile.Unregister()
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Unregister(in DEVICE_PROFILE_NOTIFY notify)
        {
            m_DeviceProfile.Unregister(notify);
        }

        /// <summary>
        /// Implement : IProfile.InitProperty()
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void InitProperty(int id, string name, object value, OnProfilePropertyChangedWithResponse<object> onValueChanged, OnProfileChanged onProfileChanged, bool bSharedProfile = false)
        {
            m_DeviceProfile.InitProperty(id, name, value, onValueChanged, onProfileChanged, bSharedProfile);
        }

        /// <summary>
        /// Implement : IProfile.UninitProperty()
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void UninitProperty(int id, OnProfilePropertyChangedWithResponse<object> onValueChanged, OnProfileChanged onProfileChanged)
        {
            m_DeviceProfile.UninitProperty(id, onValueChanged, onProfileChanged);
        }

        /// <summary>
        /// Implement : IProfile.GetPropertyCount()
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetPropertyCount()
        {
            return m_DeviceProfile.GetPropertyCount();
        }

        /// <summary>
        /// Implement : IProfile.GetProperty()
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public object GetProperty(int id)
        {
            return m_DeviceProfile.GetProperty(id);
        }

        /// <summary>
        /// Implement : IProfile.SetProperty()
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetProperty(int id, object value, object? pSender = null, bool bForceNotify = false, bool bNotifyProfileDataChange = true)
        {
            m_DeviceProfile.SetProperty(id, value, pSender, bForceNotify, bNotifyProfileDataChange);
        }

        /// <summary>
        /// Implement : IProfile.Refresh()
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Refresh()
        {
            m_DeviceProfile.Refresh();
        }

        /// <summary>
        /// Implement : IProfile.IsStarted()
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsStarted()
        {
            return m_DeviceProfile.IsStarted();
        }

        /// <summary>
        /// Implement : IProfile.RestoreFactorySetting()
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RestoreFactorySetting()
        {
            m_DeviceProfile.RestoreFactorySetting();
        }
        #endregion
    }
}
