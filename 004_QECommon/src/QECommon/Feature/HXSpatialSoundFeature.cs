/*
 * Client side of a spatial sound feature that keeps spatial sound type, head size and room type in
 * step over IPC. Register subscribes the three property clients with this object as their
 * listener. Incoming changes go to the IHXSpatialSoundListened passed at construction, and the Set
 * methods send values out through the same property clients. Unregister drops the three
 * subscriptions on the same IPC, in an order that differs from Register.
 */
namespace QECommon.Feature;

public class HXSpatialSoundFeature
{
    public class Client :
        IPropListened<HXSpatialSoundTypeProp, HX_SPATIAL_SOUND_TYPE>,
        IPropListened<HXHeadSizeDataProp, HX_HEAD_SIZE_DATA>,
        IPropListened<HXRoomTypeProp, HX_ROOM_TYPE>
    {
        public Client(IHXSpatialSoundListened listened)
        {
            m_Listened = listened;
            m_SpatialSoundTypeProp = new HXSpatialSoundTypeProp.Client();
            m_HeadSizeDataProp = new HXHeadSizeDataProp.Client();
            m_RoomTypeProp = new HXRoomTypeProp.Client();
        }

        public void Register(ClientIPC ipc)
        {
            // Each property client calls back into this object, since it implements the matching
            // IPropListened interface.
            m_SpatialSoundTypeProp.Subscribe(ipc, this);
            m_HeadSizeDataProp.Subscribe(ipc, this);
            m_RoomTypeProp.Subscribe(ipc, this);
        }

        public void Unregister(ClientIPC ipc)
        {
            m_HeadSizeDataProp.Unsubscribe(ipc);
            m_RoomTypeProp.Unsubscribe(ipc);
            m_SpatialSoundTypeProp.Unsubscribe(ipc);
        }

        public void SetSpatialSoundType(
            ClientIPC ipc,
            in HX_SPATIAL_SOUND_TYPE data
        )
        {
            // The data goes by readonly reference, so the caller's struct is not copied at this
            // call.
            m_SpatialSoundTypeProp.Set(ipc, in data);
        }

        public void SetHeadSize(
            ClientIPC ipc,
            in HX_HEAD_SIZE_DATA headSize
        )
        {
            m_HeadSizeDataProp.Set(ipc, in headSize);
        }

        public void SetRoomType(
            ClientIPC ipc,
            in HX_ROOM_TYPE roomType
        )
        {
            m_RoomTypeProp.Set(ipc, in roomType);
        }

        /// <summary>
        /// Explicit interface implementations keep the three OnChanged callbacks apart, and each is
        /// forwarded to its own listener method.
        /// </summary>
        void IPropListened<HXSpatialSoundTypeProp, HX_SPATIAL_SOUND_TYPE>.OnChanged(
            in HX_SPATIAL_SOUND_TYPE value
        )
        {
            m_Listened.OnSpatialSoundTypeChanged(in value);
        }

        void IPropListened<HXHeadSizeDataProp, HX_HEAD_SIZE_DATA>.OnChanged(
            in HX_HEAD_SIZE_DATA value
        )
        {
            m_Listened.OnHeadSizeDataChanged(in value);
        }

        void IPropListened<HXRoomTypeProp, HX_ROOM_TYPE>.OnChanged(
            in HX_ROOM_TYPE value
        )
        {
            m_Listened.OnRoomTypeChanged(in value);
        }

        /// <summary>
        /// Protected so a derived client could cast it to a wider listener interface.
        /// </summary>
        protected readonly IHXSpatialSoundListened m_Listened;
        private readonly HXSpatialSoundTypeProp.Client m_SpatialSoundTypeProp;
        private readonly HXHeadSizeDataProp.Client m_HeadSizeDataProp;
        private readonly HXRoomTypeProp.Client m_RoomTypeProp;
    }
}
