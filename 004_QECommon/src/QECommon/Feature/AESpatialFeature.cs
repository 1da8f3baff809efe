/*
 * Client side of a spatial audio feature, with one property client for scene type and one for
 * spatial sound type. Register subscribes both on a ClientIPC with this object as listener. Each
 * change notification is then relayed to the IAESpatialFeatureListend given at construction. The
 * Set methods write a new value through the matching property client, and Unregister drops both
 * subscriptions on the same IPC.
 */
namespace QECommon.Feature;

public class AESpatialFeature
{
    public class Client :
        IPropListened<AESpatialSoundTypeProp, AE_SPATIAL_SOUND_TYPE>,
        IPropListened<AESceneTypeProp, AE_SCENE_TYPE>
    {
        public Client(IAESpatialFeatureListend listener)
        {
            m_SceneTypeProp = new AESceneTypeProp.Client();
            m_SpatialTypeProp = new AESpatialSoundTypeProp.Client();

            m_Listener = listener;
        }

        public void Register(ClientIPC ipc)
        {
            m_SceneTypeProp.Subscribe(ipc, this);
            m_SpatialTypeProp.Subscribe(ipc, this);
        }

        public void Unregister(ClientIPC ipc)
        {
            m_SceneTypeProp.Unsubscribe(ipc);
            m_SpatialTypeProp.Unsubscribe(ipc);
        }

        /// <summary>
        /// Explicit interface implementations let one class take both properties' OnChanged
        /// callbacks; each goes to a differently named listener method.
        /// </summary>
        void IPropListened<AESpatialSoundTypeProp, AE_SPATIAL_SOUND_TYPE>.OnChanged(in AE_SPATIAL_SOUND_TYPE value)
        {
            m_Listener.OnSpatialSoundTypeChanged(in value);
        }

        void IPropListened<AESceneTypeProp, AE_SCENE_TYPE>.OnChanged(in AE_SCENE_TYPE value)
        {
            m_Listener.OnSceneChanged(value);
        }

        public void SetSpatialSoundType(ClientIPC ipc, in AE_SPATIAL_SOUND_TYPE data)
        {
            m_SpatialTypeProp.Set(ipc, data);
        }

        public void SetSceneType(ClientIPC ipc, in AE_SCENE_TYPE type)
        {
            m_SceneTypeProp.Set(ipc, type);
        }

        private readonly AESceneTypeProp.Client m_SceneTypeProp;
        private readonly AESpatialSoundTypeProp.Client m_SpatialTypeProp;

        /// <summary>
        /// Protected so derived clients can cast it to a wider listener interface for the callbacks
        /// they add.
        /// </summary>
        protected readonly IAESpatialFeatureListend m_Listener;
    }
}
