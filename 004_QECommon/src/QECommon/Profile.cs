/*
 * Binds one typed profile property, identified by an ID and name that the subclass supplies, to an
 * IProfile store. Register gives the profile a default value and two callbacks: one delivers
 * changed values, the other replaces the profile reference. Get, Set and Refresh then go through
 * the bound profile, and change notifications reach the caller's listener either inline or through
 * a MessageOwner. Unregister must run before the object is finalized.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Runtime.CompilerServices;
using static QEDebug.QE;
using PropertyItem = QECommon.PROPERTY_ITEM;
using static QEDebug.Log;
using System.Reflection;

namespace QECommon
{
    public struct PROPERTY_ITEM
    {
        /// <summary>
        /// JsonInclude makes System.Text.Json serialise these public fields, which it skips by
        /// default.
        /// </summary>
        [JsonInclude] public String Name;
        [JsonInclude] public Object Value;
        [JsonInclude] public Int64 LastTimestamp;
        /// <summary>
        /// LastTimestamp starts at 0 for a newly built item.
        /// </summary>
        public PROPERTY_ITEM( String name, Object value )
        {
            Name = name;
            Value = value;
            LastTimestamp = 0;
        }
    }

    public abstract class ProfileProperty< _ValueType > where _ValueType : notnull
    {
        ~ProfileProperty( )
        {
            Verify( m_pProfile == null );
            Verify( m_pOnValueChanged == null );
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void Register( IProfile profile, in _ValueType defaultValue, OnProfilePropertyChanged< _ValueType >? pListener = null, bool bSharedProfile = false, MessageOwner? pMessageOwner = null, bool bForceNotifyProfileDataChanged = true )
        {
            Verify( profile != null );
            Verify( m_pProfile == null );
            Verify( m_pOnValueChanged == null );

            m_pProfile = profile;
            m_pOnValueChanged = pListener;
            m_pMessageOwner = pMessageOwner;
            m_bNotifyProfileDataChanged = bForceNotifyProfileDataChanged;

            m_pProfile.InitProperty( GetID( ), GetName( ), defaultValue, OnValueChanged, OnProfileChanged, bSharedProfile );
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void Unregister( )
        {
            if ( m_pProfile != null )
            {
                m_pProfile.UninitProperty( GetID( ), OnValueChanged, OnProfileChanged );
                m_pProfile = null;
                m_pOnValueChanged = null;
            }
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void Set( in _ValueType value )
        {
            Verify( m_pProfile != null );
            Verify( value != null );

            m_pProfile.SetProperty( GetID( ), value, this, bForceNotify: false, m_bNotifyProfileDataChanged );
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void Refresh( )
        {
            Verify( m_pProfile != null );

            m_pProfile.Refresh( );
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public _ValueType Get( )
        {
            Verify( m_pProfile != null );

            // The stored object is cast to _ValueType, so a value of another type throws
            // InvalidCastException.
            return ( _ValueType )m_pProfile.GetProperty( GetID( ) );
        }

        /// <summary>
        /// With a MessageOwner, the value is cast on the calling thread, and the listener and then
        /// pResponse run later through AsyncExecute. Without one, both run inline. In both paths
        /// pResponse runs after the listener, even when no listener is set.
        /// </summary>
        private void OnValueChanged( in Object obj, Action? pResponse = null )
        {
            Verify( obj is _ValueType, $"Id={GetID( )}, Name={GetName( )}, obj={obj}" );
            if ( m_pMessageOwner != null )
            {
                var value = (_ValueType)obj;
                m_pMessageOwner.AsyncExecute( ( ) =>
                {
                    m_pOnValueChanged?.Invoke( in value );
                    pResponse?.Invoke( );
                } );
            }
            else
            {
                m_pOnValueChanged?.Invoke( (_ValueType)obj );
                pResponse?.Invoke( );
            }
        }

        /// <summary>
        /// Lets the profile swap in a different IProfile. The field is volatile, so other threads
        /// read the new reference.
        /// </summary>
        private void OnProfileChanged( IProfile profile )
        {
            m_pProfile = profile;
        }

        protected abstract UInt16 GetID( );
        protected abstract String GetName( );

        /// <summary>
        /// Null whenever the property is not registered.
        /// </summary>
        private volatile IProfile? m_pProfile = null;
        private OnProfilePropertyChanged< _ValueType >? m_pOnValueChanged = null;
        private MessageOwner? m_pMessageOwner = null;
        private Boolean m_bNotifyProfileDataChanged = true;
    }
}
