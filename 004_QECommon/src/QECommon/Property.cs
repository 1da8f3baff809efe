/*
 * Frames typed values into IPC messages and fans them out to subscribed targets. Every message
 * starts with an 8-byte IPC_MSG header whose Length counts the whole message, and list messages
 * add a 2-byte element count before the elements. BaseProperty builds such messages in HGlobal
 * buffers, or as a packed stack struct for unmanaged values, sends or replies them over a
 * ServiceIPC, ClientIPC or Target, and parses received buffers back into values. It switches to
 * the ICustomMarshalType hooks when the value type implements them. Subscriber keeps the
 * reference-counted targets that Notify and Execute walk, and FuncController gates operations
 * behind an enable flag and a mutex.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;

namespace QECommon
{
    /// <summary>
    /// Gates work behind an enable flag; the flag and a running operation share one mutex, so
    /// Enable and Disable on another thread wait until an operation begun by BeginOperation has
    /// ended.
    /// </summary>
    public class FuncController
    {
        /// <summary>
        /// A System.Threading.Mutex belongs to the thread that acquired it, so EndOperation has to
        /// run on the thread whose BeginOperation returned true.
        /// </summary>
        private readonly Mutex m_Mutex = new Mutex();
        /// <summary>
        /// Starts false, so BeginOperation refuses work until Enable has been called.
        /// </summary>
        private bool m_bEnable = false;

        /// <summary>
        /// Must alternate with Disable: enabling twice in a row fails the Verify check, as does
        /// disabling twice.
        /// </summary>
        public void Enable()
        {
            QEDebug.QE.Verify( m_Mutex.WaitOne() );
            QEDebug.QE.Verify( !m_bEnable );
            m_bEnable = true;
            m_Mutex.ReleaseMutex();
        }

        public void Disable()
        {
            QEDebug.QE.Verify( m_Mutex.WaitOne() );
            QEDebug.QE.Verify( m_bEnable );
            m_bEnable = false;
            m_Mutex.ReleaseMutex();
        }

        /// <summary>
        /// On true the mutex is still held, and the caller must call EndOperation once; on false
        /// the mutex has already been released, and EndOperation must not be called.
        /// </summary>
        public bool BeginOperation()
        {
            QEDebug.QE.Verify( m_Mutex.WaitOne() );
            if( !m_bEnable )
            {
                m_Mutex.ReleaseMutex();
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Releases the mutex kept by a BeginOperation that returned true.
        /// </summary>
        public void EndOperation()
        {
            m_Mutex.ReleaseMutex();
        }
    }
    
#region Property Subscriber
/// <summary>
/// Holds the targets that receive notifications; each list entry carries one Refer, balanced by a
/// Release when it leaves through Unsubscribe, Stop, replacement or the validity sweep in Notify
/// and Execute.
/// </summary>
public class Subscriber
{
    public void Subscribe( QEIPC.Target client )
    {
        // Targets are matched with Equals, so subscribing an equal target again replaces the old
        // entry instead of adding a duplicate.
        int index = m_TargetList.FindIndex(target => target.Equals(client));

        if(index == -1)
            m_TargetList.Add(client);
        else
        {
            QEDebug.QE.Verify( index >= 0 );
            
            // The old entry gives up its reference before the new client takes its slot, keeping
            // one reference per entry.
            m_TargetList[index].Release();
            m_TargetList[index] = client;
        }

        // Runs in both branches, so the stored client holds the reference that the list owns.
        client.Refer();
    }

    /// <summary>
    /// A target that is not in the list is ignored.
    /// </summary>
    public void Unsubscribe( QEIPC.Target client )
    {
        int index = m_TargetList.FindIndex(target => target.Equals(client));

        if(index != -1)
        {
            QEDebug.QE.Verify( index >= 0 );

            m_TargetList[index].Release();
            m_TargetList.RemoveAt( index );
        }
    }

    /// <summary>
    /// The list must be empty by finalization, so Stop or Unsubscribe has to release every target
    /// first.
    /// </summary>
    ~Subscriber()
    {
        QEDebug.QE.Verify( m_TargetList.Count == 0);
    }

    /// <summary>
    /// Expects an empty subscriber, so Subscribe calls must come after Start.
    /// </summary>
    public void Start()
    {
        QEDebug.QE.Verify( m_TargetList.Count == 0);
    }

    /// <summary>
    /// Releases every target's reference and empties the list, which satisfies the finalizer's
    /// check.
    /// </summary>
    public void Stop()
    {
        for( int i = 0; i < m_TargetList.Count; ++i)
            m_TargetList[i].Release();

        m_TargetList.Clear();
    }
    
    /// <summary>
    /// Calls sendData with value for each valid target and drops invalid ones on the way. RemoveAt
    /// shifts later entries down, so --i makes the loop test the entry that moved into slot i: with
    /// [A, B, C] and B invalid, B is removed at i = 1 and C is checked next, also at i = 1.
    /// </summary>
    public void Notify<_ValueType>( NotifyAction<_ValueType> sendData, in _ValueType value )
    {
       for( int i = 0; i < m_TargetList.Count; ++i)
       {
           if(!m_TargetList[i].IsClientValid())
           {
               m_TargetList[i].Release();
               m_TargetList.RemoveAt(i);
               --i;
           }
           else
            {
                sendData( m_TargetList[i], value);
            }
        }
    }

    /// <summary>
    /// Same sweep as Notify, but sendData receives only the target and decides itself what to send.
    /// </summary>
    public void Execute( Action<QEIPC.Target> sendData )
    {
       for( int i = 0; i < m_TargetList.Count; ++i)
       {
           if(!m_TargetList[i].IsClientValid())
           {
               m_TargetList[i].Release();
               m_TargetList.RemoveAt(i);
               --i;
           }
           else
            {
                sendData( m_TargetList[i] );
            }
        }
    }
    
    /// <summary>
    /// Keeps subscription order; a replacement reuses the old index.
    /// </summary>
    private readonly List<QEIPC.Target> m_TargetList = new List<QEIPC.Target>();
}
#endregion // Property Subscriber

/// <summary>
/// Static helpers that the property classes share for building, sending and parsing messages.
/// Buffers returned by ConstructMsg and the list builders come from AllocHGlobal and belong to the
/// caller; the Send and Reply helpers free them after the call returns, whether or not it
/// succeeded.
/// </summary>
public class BaseProperty<_Value>
{
    /// <summary>
    /// Size of the IPC_MSG header; builders and parsers verify it against
    /// Marshal.SizeOf&lt;IPC_MSG&gt;() before using it as an offset.
    /// </summary>
    private const int HEADER_LENGTH = 8;
    /// <summary>
    /// Size of the element count that follows the header in list messages, written and read as a
    /// short.
    /// </summary>
    private const int HEADER_LIST_COUNT_LENGTH = 2;

#region construct IPC message
    protected static nint ConstructMsg( ushort msgID, in _Value value )
    {
        // A value type that implements ICustomMarshalType is boxed here and routed to the overload
        // below, which lets the value write its own bytes.
        if( value is ICustomMarshalType<_Value> customValue )
        {
            ICustomMarshalType<_Value> thisValue = customValue;
            return ConstructMsg( msgID, in thisValue );
        }
        QEDebug.QE.Verify( value != null);
        QEDebug.QE.Verify( Marshal.SizeOf<QEIPC.IPC_MSG>() == HEADER_LENGTH );

        // Length covers header plus payload: an 8-byte header and a 12-byte struct give Length 20,
        // and that many bytes are allocated.
        var header = new QEIPC.IPC_MSG { MsgID = msgID, Length = (uint)(HEADER_LENGTH + Marshal.SizeOf(value)) };
        nint pNotifyMsg = Marshal.AllocHGlobal((int)header.Length);
        
        Marshal.StructureToPtr( header, pNotifyMsg, false);
        Marshal.StructureToPtr(value, pNotifyMsg + HEADER_LENGTH, false);

        return pNotifyMsg;
    }

    /// <summary>
    /// The payload size comes from GetLength, and the bytes from MarshalValue, which gets the
    /// pointer just past the header by ref.
    /// </summary>
    protected static nint ConstructMsg( ushort msgID, in ICustomMarshalType<_Value> value )
    {
        QEDebug.QE.Verify( value != null);
        QEDebug.QE.Verify( Marshal.SizeOf<QEIPC.IPC_MSG>() == HEADER_LENGTH );

        var header = new QEIPC.IPC_MSG { MsgID = msgID, Length = (uint)(HEADER_LENGTH + value.GetLength()) };
        nint pNotifyMsg = Marshal.AllocHGlobal((int)header.Length);

        Marshal.StructureToPtr( header, pNotifyMsg, false );
        nint p = pNotifyMsg + HEADER_LENGTH;
        value.MarshalValue( ref p );

        return pNotifyMsg;
    }
#endregion // construct IPC message

#region send managed property data
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected static void SendManagedData( QEIPC.ServiceIPC ipc, ushort msgID, in _Value value )
    {
        // The buffer is freed as soon as SendMessage returns, so the message has to be consumed
        // within that call.
        nint pNotifyMsg = ConstructMsg( msgID, value );

        if ( !ipc.SendMessage(pNotifyMsg) )
        {
            QEDebug.Log.Error($"IPC message send failed! {msgID}");
        }

        Marshal.FreeHGlobal( pNotifyMsg );
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected static void SendManagedData( QEIPC.ClientIPC ipc, ushort msgID, in _Value value )
    {
        nint pNotifyMsg = ConstructMsg( msgID, value );

        if ( !ipc.SendMessage(pNotifyMsg) )
        {
            QEDebug.Log.Error($"IPC message send failed! {msgID}");
        }

        Marshal.FreeHGlobal( pNotifyMsg );
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected static void SendManagedData( QEIPC.Target ipc, ushort msgID, in _Value value )
    {
        nint pNotifyMsg = ConstructMsg( msgID, value );

        if ( !ipc.SendMessage(pNotifyMsg) )
        {
            QEDebug.Log.Error($"IPC message send failed! {msgID}");
        }

        Marshal.FreeHGlobal( pNotifyMsg );
    }
#endregion // send managed property data

#region send ack managed data
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected static void ReplyManagedData( QEIPC.Target ipc, ushort msgID, in _Value value )
    {
        // Same as SendManagedData, but answers through ReplyMessage on the target.
        nint pNotifyMsg = ConstructMsg( msgID, value );

        if ( !ipc.ReplyMessage(pNotifyMsg) )
        {
            QEDebug.Log.Error($"IPC message send failed! {msgID}");
        }

        Marshal.FreeHGlobal( pNotifyMsg );
    }
#endregion  // send ack managed data

#region send unmanaged non-list property data
    /// <summary>
    /// Pack = 1 with sequential layout puts Data right after Header with no padding, so header and
    /// payload form one contiguous message without a heap buffer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    protected struct DATA_MSG
    {
        public QEIPC.IPC_MSG Header;
        public _Value Data;

        public DATA_MSG( ushort msgID, in _Value data )
        {
            // A struct constructor must assign every field before it may use this, which the
            // SizeOf(this) call below does.
            Header = default;
            Data = default;
            Header.MsgID = msgID;
            // Length is the marshalled size of the whole struct, header included: 8 + 4 = 12 for
            // an int payload.
            Header.Length = (uint)System.Runtime.InteropServices.Marshal.SizeOf( this );
            Data = data;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected static void SendUnmanagedData( QEIPC.ServiceIPC ipc, ushort msgID, in _Value value )
    {
        QEIPC.ServiceIPC thisReceiver = ipc;
        // The message lives on the stack; Header is passed by reference, so the receiver gets the
        // start of the contiguous header-and-data block.
        var msg = new DATA_MSG( msgID, value);
        if( !thisReceiver.SendMessage( in msg.Header ) )
        {
            QEDebug.Log.Error($"IPC message send failed! {msgID}");
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected static void SendUnmanagedData( QEIPC.ClientIPC ipc, ushort msgID, in _Value value )
    {
        QEIPC.ClientIPC thisReceiver = ipc;
        var msg = new DATA_MSG( msgID, value);
        if( !thisReceiver.SendMessage( in msg.Header ) )
        {
            QEDebug.Log.Error($"IPC message send failed! {msgID}");
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected static void SendUnmanagedData( QEIPC.Target ipc, ushort msgID, in _Value value )
    {
        QEIPC.Target thisReceiver = ipc;
        var msg = new DATA_MSG( msgID, value);
        if( !thisReceiver.SendMessage( in msg.Header ) )
        {
            QEDebug.Log.Error($"IPC message send failed! {msgID}");
        }
    }
#endregion // send unmanaged non-list property data

#region send unmanaged ack message
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected static void ReplyUnmanagedData( QEIPC.Target ipc, ushort msgID, in _Value value )
    {
        QEIPC.Target thisReceiver = ipc;
        // Reply variant of SendUnmanagedData, going through ReplyMessage on the target.
        var msg = new DATA_MSG( msgID, value);
        if( !thisReceiver.ReplyMessage( in msg.Header ) )
        {
            QEDebug.Log.Error($"IPC message send failed! {msgID}");
        }
    }
#endregion // send unmanaged ack message

#region get nonlist data from notify message
    /// <summary>
    /// Reads one value from the payload 8 bytes past notifyMsg. The type test uses default(_Value),
    /// so for a struct implementing ICustomMarshalType the default instance's UnmarshalValue parses
    /// the bytes and must not depend on that instance's fields.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected static _Value GetData( nint notifyMsg )
    {
        QEDebug.QE.Verify( Marshal.SizeOf<QEIPC.IPC_MSG>() == HEADER_LENGTH );

        _Value value = default;
        nint p = notifyMsg + HEADER_LENGTH;

        if( value is ICustomMarshalType<_Value> customValue )
        {
            return customValue.UnmarshalValue( ref p );
        }

        // Without the custom hook the payload is read as a plain marshalled structure.
        value = Marshal.PtrToStructure<_Value>( p )!;
        
        QEDebug.QE.Verify( value != null );

        return value;
    }
#endregion // get nonlist data from notify message

#region construct IPC list data message
    /// <summary>
    /// Layout is header, short count, then the elements back to back: three 12-byte elements give
    /// Length = 2 + 8 + 36 = 46.
    /// </summary>
    protected static nint ConstructListMsg( ushort msgID, in _Value[] valueList)
    {
        _Value pDefaultValue = default;
        QEDebug.QE.Verify( pDefaultValue != null);
        
        if( pDefaultValue is ICustomMarshalType<_Value> customValue )
        {
            // Custom types are sized element by element, since each may have a different length.
            return ConstructCustomListMsg( msgID, valueList );
        }

        QEDebug.QE.Verify( valueList != null);
        QEDebug.QE.Verify( Marshal.SizeOf<QEIPC.IPC_MSG>() == HEADER_LENGTH );

        var header = new QEIPC.IPC_MSG { MsgID = msgID, Length = (uint)(HEADER_LIST_COUNT_LENGTH) + (uint)(HEADER_LENGTH + Marshal.SizeOf(pDefaultValue) * valueList.Length)};

        nint pNotifyMsg = Marshal.AllocHGlobal((int)header.Length);
        nint pBuffer = pNotifyMsg;

        Marshal.StructureToPtr( header, pBuffer, false);
        pBuffer += HEADER_LENGTH;

        // Written as Int16 to match what GetListData reads back.
        Marshal.WriteInt16( pBuffer, (short)valueList.Length );
        pBuffer += HEADER_LIST_COUNT_LENGTH;

        foreach (_Value pValue in valueList)
        {
            QEDebug.QE.Verify( pValue != null);

            Marshal.StructureToPtr( pValue, pBuffer, false);

            // Advancing by each element's marshalled size keeps the elements back to back.
            pBuffer += Marshal.SizeOf(pValue);
        }
        return pNotifyMsg;
    }

    /// <summary>
    /// A first pass sums GetLength over all elements to size the buffer; the second lets each
    /// element write itself, with MarshalValue advancing pBuffer.
    /// </summary>
    protected static nint ConstructCustomListMsg( ushort msgID, in _Value[] valueList)
    {
        QEDebug.QE.Verify( valueList != null);
        QEDebug.QE.Verify( Marshal.SizeOf<QEIPC.IPC_MSG>() == HEADER_LENGTH );

		int dataLength = 0;
        foreach ( _Value pValue in valueList )
        {
            QEDebug.QE.Verify( pValue != null);
            QEDebug.QE.Verify( pValue is ICustomMarshalType<_Value>);
            ICustomMarshalType<_Value> pValue1 = (ICustomMarshalType<_Value>)pValue;

            dataLength += pValue1.GetLength();
        }
        
        var header = new QEIPC.IPC_MSG { MsgID = msgID, Length = (uint)(HEADER_LIST_COUNT_LENGTH) + (uint)(HEADER_LENGTH + dataLength)};

        nint pNotifyMsg = Marshal.AllocHGlobal((int)header.Length);
        nint pBuffer = pNotifyMsg;

        Marshal.StructureToPtr( header, pBuffer, false);
        pBuffer += HEADER_LENGTH;

        Marshal.WriteInt16( pBuffer, (short)valueList.Length );
        pBuffer += HEADER_LIST_COUNT_LENGTH;

        foreach (_Value pValue in valueList)
        {
            QEDebug.QE.Verify( pValue != null);
            QEDebug.QE.Verify( pValue is ICustomMarshalType<_Value>);
            ICustomMarshalType<_Value> pValue1 = (ICustomMarshalType<_Value>)pValue;
            
            pValue1.MarshalValue( ref pBuffer );
        }
        return pNotifyMsg;
    }
#endregion // construct IPC list data message

#region IPC
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected static void SendListData(QEIPC.ServiceIPC ipc, ushort msgID, in _Value[] valueList)
    {
        // Same ownership rule as SendManagedData: the list buffer is freed once SendMessage
        // returns.
        nint pNotifyMsg = ConstructListMsg( msgID, valueList );

        if ( !ipc.SendMessage(pNotifyMsg) )
        {
            QEDebug.Log.Error($"IPC message send failed! {msgID}");
        }

        Marshal.FreeHGlobal(pNotifyMsg);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected static void SendListData(QEIPC.ClientIPC ipc, ushort msgID, in _Value[] valueList)
    {
        nint pNotifyMsg = ConstructListMsg( msgID, valueList );

        if ( !ipc.SendMessage(pNotifyMsg) )
        {
            QEDebug.Log.Error($"IPC message send failed! {msgID}");
        }

        Marshal.FreeHGlobal(pNotifyMsg);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected static void SendListData(QEIPC.Target ipc, ushort msgID, in _Value[] valueList)
    {
        nint pNotifyMsg = ConstructListMsg( msgID, valueList );

        if ( !ipc.SendMessage(pNotifyMsg) )
        {
            QEDebug.Log.Error($"IPC message send failed! {msgID}");
        }

        Marshal.FreeHGlobal(pNotifyMsg);
    }
#endregion // IPC

#region send ack list data
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected static void ReplyListData(QEIPC.Target ipc, ushort msgID, in _Value[] valueList)
    {
        // Reply variant of SendListData, going through ReplyMessage on the target.
        nint pNotifyMsg = ConstructListMsg( msgID, valueList );

        if ( !ipc.ReplyMessage(pNotifyMsg) )
        {
            QEDebug.Log.Error($"IPC message send failed! {msgID}");
        }

        Marshal.FreeHGlobal(pNotifyMsg);
    }
#endregion // send ack list data

#region get list data from notify message
    /// <summary>
    /// Parses a list built by ConstructListMsg and returns an empty array instead of reading past
    /// the message when the count disagrees with Length.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected static _Value[] GetListData( nint notifyMsg )
    {
        _Value pDefaultValue = default;
        QEDebug.QE.Verify( pDefaultValue != null);

        if( pDefaultValue is ICustomMarshalType<_Value> customValue )
        {
            var pCustomMetaValue = (ICustomMarshalType<_Value>)pDefaultValue;
            return GetCustomListData( notifyMsg, pCustomMetaValue );
        }

        QEDebug.QE.Verify( Marshal.SizeOf<QEIPC.IPC_MSG>() == HEADER_LENGTH );

        QEIPC.IPC_MSG header = Marshal.PtrToStructure<QEIPC.IPC_MSG>( notifyMsg );
        // Bytes left for elements after header and count; a Length below 10 gives a negative value
        // and the message is rejected.
        long available = (long)header.Length - HEADER_LENGTH - HEADER_LIST_COUNT_LENGTH;
        if (available < 0)
        {
            QEDebug.Log.Error($"IPC list message length invalid! {header.Length}");
            return Array.Empty<_Value>();
        }

        notifyMsg += HEADER_LENGTH;

        // list count section
        short count = Marshal.ReadInt16( notifyMsg );
        QEDebug.QE.Verify( count >= 0 );
        notifyMsg += HEADER_LIST_COUNT_LENGTH;

        if (count == 0)
            return Array.Empty<_Value>();

        int size = Marshal.SizeOf<_Value>();
        // Rejects counts whose elements would run past Length: with Length 46 and 12-byte
        // elements, 36 bytes remain, so 3 elements pass and 4 (48 bytes) fail.
        if (count < 0 || (long)count * size > available)
        {
            QEDebug.Log.Error($"IPC list message count exceeds length! {count}");
            return Array.Empty<_Value>();
        }

        _Value [] valueList = new _Value[count];
        for (int i = 0; i < count; ++i)
        {
            _Value? value = Marshal.PtrToStructure<_Value>( notifyMsg );
            QEDebug.QE.Verify( value != null );
            valueList[i] = value;
            // Elements have a fixed size, so each one starts size bytes after the previous.
            notifyMsg += size;
        }

        return valueList;
    }

    
    /// <summary>
    /// Custom elements vary in size, so the count is bounded up front only by the available byte
    /// count, and each element is then checked against the end pointer.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected static _Value[] GetCustomListData( nint notifyMsg, ICustomMarshalType<_Value> customValue )
    {
        QEDebug.QE.Verify( Marshal.SizeOf<QEIPC.IPC_MSG>() == HEADER_LENGTH );

        QEIPC.IPC_MSG header = Marshal.PtrToStructure<QEIPC.IPC_MSG>( notifyMsg );
        long available = (long)header.Length - HEADER_LENGTH - HEADER_LIST_COUNT_LENGTH;
        if (available < 0)
        {
            QEDebug.Log.Error($"IPC list message length invalid! {header.Length}");
            return Array.Empty<_Value>();
        }
        // First address past the bytes that Length covers.
        nint end = notifyMsg + (nint)header.Length;

        notifyMsg += HEADER_LENGTH;

        // list count section
        short count = Marshal.ReadInt16( notifyMsg );
        QEDebug.QE.Verify( count >= 0 );
        notifyMsg += HEADER_LIST_COUNT_LENGTH;

        if (count == 0)
            return Array.Empty<_Value>();

        if (count < 0 || count > available)
        {
            QEDebug.Log.Error($"IPC list message count exceeds length! {count}");
            return Array.Empty<_Value>();
        }

        _Value [] valueList = new _Value[count];

        for (int i = 0; i < count; ++i)
        {
            // Stops before reading when the earlier elements have already used up the whole
            // message.
            if (notifyMsg >= end)
            {
                QEDebug.Log.Error($"IPC list message count exceeds length! {count}");
                return Array.Empty<_Value>();
            }
            _Value? value = customValue.UnmarshalValue( ref notifyMsg );
            // An element may end exactly at end, but one that moved past it was read beyond the
            // message.
            if (notifyMsg > end)
            {
                QEDebug.Log.Error($"IPC list message element exceeds length! {i}");
                return Array.Empty<_Value>();
            }
            QEDebug.QE.Verify( value != null );
            valueList[i] = value;
        }

        return valueList;
    }
#endregion // get list data from notify message
}

/// <summary>
/// Variant for struct values, serialised into an HGlobal buffer through Marshal or
/// ICustomMarshalType.
/// </summary>
public class ManagedProperty<_Value> : BaseProperty<_Value> where _Value : struct
{
#region managed data
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected static void SetData( QEIPC.ServiceIPC ipc, ushort msgID, in _Value value )
    {
        SendManagedData( ipc, msgID, in value );
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected static void SetData( QEIPC.ClientIPC ipc, ushort msgID, in _Value value )
    {
        SendManagedData( ipc, msgID, in value );
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected static void SetData( QEIPC.Target ipc, ushort msgID, in _Value value )
    {
        SendManagedData( ipc, msgID, in value );
    }
#endregion // managed data

#region set managed ack data
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected static void ReplyData( QEIPC.Target ipc, ushort msgID, in _Value value )
    {
        ReplyManagedData( ipc, msgID, in value );
    }
#endregion // set managed ack data
}

/// <summary>
/// Variant for unmanaged values, sent as a DATA_MSG built on the stack without a heap buffer.
/// </summary>
public class UnmanagedProperty<_Value> : BaseProperty<_Value> where _Value : unmanaged
{
#region set unmanaged data
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected static void SetData( QEIPC.ServiceIPC ipc, ushort msgID, in _Value value )
    {
        SendUnmanagedData( ipc, msgID, in value );
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected static void SetData( QEIPC.ClientIPC ipc, ushort msgID, in _Value value )
    {
        SendUnmanagedData( ipc, msgID, in value );
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected static void SetData( QEIPC.Target ipc, ushort msgID, in _Value value )
    {
        SendUnmanagedData( ipc, msgID, in value );
    }
#endregion // set unmanaged data

#region set unamanged ack data
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected static void ReplyData( QEIPC.Target ipc, ushort msgID, in _Value value )
    {
        ReplyUnmanagedData( ipc, msgID, in value );
    }
#endregion // set unamanged ack data
}
}
