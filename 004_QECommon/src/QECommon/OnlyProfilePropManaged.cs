/*
 * Defines a property pair that is read and written only through request messages and kept in a
 * profile store, with no subscription or notify. The client side sends set and get requests
 * through a client part built from three message IDs. The service side binds that part's set and
 * get to the profile store's Set and Get, so the profile is where client requests end up. Register
 * attaches the profile property and the IPC handle. The Managed form takes any struct; the
 * Unmanaged form takes unmanaged types.
 */
using System;
using System.Runtime.CompilerServices;

namespace QECommon
{
    /// <summary>
    /// _ValueType is any struct; _Property is only passed on as a type argument.
    /// </summary>
    public class OnlyProfilePropManaged<_ValueType, _Property> where _ValueType : struct
    {
        /// <summary>
        /// Client side: with only three message IDs it has set and get but no subscribe.
        /// </summary>
        public class BaseClient
        {
            private readonly FuncClientManaged<_ValueType, _Property>.Client m_FuncClient;

            protected BaseClient(UInt16 SetMsgID,
                UInt16 GetMsgID,
                UInt16 GetRespMsgID)
            {
                m_FuncClient = new FuncClientManaged<_ValueType, _Property>.Client(SetMsgID, GetMsgID, GetRespMsgID);
            }

            ~BaseClient()
            {
            }

            /// <summary>
            /// Unlike the buffered forms, Get needs ipc, writes the value by reference and returns
            /// a success flag.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool Get(ClientIPC ipc, ref _ValueType value)
            {
                return m_FuncClient.Get(ipc, ref value);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Set(ClientIPC ipc, in _ValueType value)
            {
                m_FuncClient.Set(ipc, in value);
            }
        }

        /// <summary>
        /// Service side: a profile store and a client service part, linked only by the two bindings
        /// in the constructor.
        /// </summary>
        public class BaseService
        {
            private readonly FuncProfile<_ValueType, _Property>.Service m_FuncProfile;
            private readonly FuncClientManaged<_ValueType, _Property>.Service m_FuncClient;

            protected BaseService(UInt16 SetMsgID,
                UInt16 GetMsgID,
                UInt16 GetRespMsgID)
            {
                m_FuncProfile = new FuncProfile<_ValueType, _Property>.Service();
                m_FuncClient = new FuncClientManaged<_ValueType, _Property>.Service(SetMsgID, GetMsgID, GetRespMsgID);

                // Client sets are routed to the profile's Set and client gets to the profile's
                // Get, with no handler in between.
                m_FuncClient.BindSet(m_FuncProfile.Set);
                m_FuncClient.BindGet(m_FuncProfile.Get);
            }

            /// <summary>
            /// Undoes both constructor bindings.
            /// </summary>
            ~BaseService()
            {
                m_FuncClient.UnbindSet();
                m_FuncClient.UnbindGet();
            }

            /// <summary>
            /// The profile receives its property before the client part is attached to ipc.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(ProfileProperty<_ValueType> prop, ServiceIPC ipc)
            {
                m_FuncProfile.Register(prop);
                m_FuncClient.Register(ipc);
            }

            /// <summary>
            /// Keeps the same order as Register rather than reversing it: the profile first, then
            /// ipc.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister(ServiceIPC ipc)
            {
                m_FuncProfile.Unregister();
                m_FuncClient.Unregister(ipc);
            }
        }
    }

    /// <summary>
    /// Same as the managed form, with _ValueType restricted to unmanaged types and the unmanaged
    /// client parts.
    /// </summary>
    public class OnlyProfilePropUnmanaged<_ValueType, _Property> where _ValueType : unmanaged
    {
        public class BaseClient
        {
            private readonly FuncClientUnmanaged<_ValueType, _Property>.Client m_FuncClient;

            protected BaseClient(UInt16 SetMsgID,
                UInt16 GetMsgID,
                UInt16 GetRespMsgID)
            {
                // Only the three set and get IDs are used; there is no subscription part.
                m_FuncClient = new FuncClientUnmanaged<_ValueType, _Property>.Client(SetMsgID, GetMsgID, GetRespMsgID);
            }

            ~BaseClient()
            {
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool Get(ClientIPC ipc, ref _ValueType value)
            {
                return m_FuncClient.Get(ipc, ref value);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Set(ClientIPC ipc, in _ValueType value)
            {
                m_FuncClient.Set(ipc, in value);
            }
        }

        public class BaseService
        {
            private readonly FuncProfile<_ValueType, _Property>.Service m_FuncProfile;
            private readonly FuncClientUnmanaged<_ValueType, _Property>.Service m_FuncClient;

            protected BaseService(UInt16 SetMsgID,
                UInt16 GetMsgID,
                UInt16 GetRespMsgID)
            {
                m_FuncProfile = new FuncProfile<_ValueType, _Property>.Service();
                m_FuncClient = new FuncClientUnmanaged<_ValueType, _Property>.Service(SetMsgID, GetMsgID, GetRespMsgID);

                // The same two bindings as the managed service: the profile's Set and Get.
                m_FuncClient.BindSet(m_FuncProfile.Set);
                m_FuncClient.BindGet(m_FuncProfile.Get);
            }

            ~BaseService()
            {
                m_FuncClient.UnbindSet();
                m_FuncClient.UnbindGet();
            }

            /// <summary>
            /// Same order as the managed Register: the profile property first, then ipc.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Register(ProfileProperty<_ValueType> prop, ServiceIPC ipc)
            {
                m_FuncProfile.Register(prop);
                m_FuncClient.Register(ipc);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Unregister(ServiceIPC ipc)
            {
                m_FuncProfile.Unregister();
                m_FuncClient.Unregister(ipc);
            }
        }
    }
}
