/*
 * Carries a command acknowledgement: a copy of the unmanaged command, an error code and an
 * optional reason, serialised through ICustomMarshalType for the property messages. The wire
 * layout is the command's marshalled bytes, a 4-byte error code, then the string as MarshalString
 * writes it, and GetLength, MarshalValue and UnmarshalValue must agree on it.
 */
using System;
using System.Runtime.InteropServices;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct UNMANAGED_COMMAND_ACK<T> : ICustomMarshalType<UNMANAGED_COMMAND_ACK<T>>, IEquatable<UNMANAGED_COMMAND_ACK<T>> where T : unmanaged
    {
        /// <summary>
        /// Set by the constructor to Marshal.SizeOf&lt;T&gt;(); a default instance holds 0, which
        /// is why UnmarshalValue does not use it.
        /// </summary>
        public readonly int CommandInfoSize;

        public T CommandInfo;
        public int ErrorCode;
        public string? Reason;

        public UNMANAGED_COMMAND_ACK(in T commandInfo, int errorCode, string? reason)
        {
            CommandInfoSize = Marshal.SizeOf<T>();
            CommandInfo = commandInfo;
            ErrorCode = errorCode;
            Reason = reason;
        }

        /// <summary>
        /// Number of payload bytes MarshalValue writes; the message header is added by the caller.
        /// </summary>
        public readonly int GetLength()
        {
            return CommandInfoSize + sizeof(int) + MarshalString.Len( Reason );
        }


        public readonly void MarshalValue( ref nint p )
        {
            Marshal.StructureToPtr( CommandInfo, p, false );
            p += CommandInfoSize;

            Marshal.WriteInt32( p, ErrorCode );
            p += sizeof(int);

            p += MarshalString.MarshalStringToPtr( p, Reason );
        }

        /// <summary>
        /// Builds and returns a new value and leaves this instance as it is, so it works on the
        /// default instance the generic readers call it on; p ends just past the string.
        /// </summary>
        public readonly UNMANAGED_COMMAND_ACK<T> UnmarshalValue( ref nint p )
        {
    UNMANAGED_COMMAND_ACK<T> value = new UNMANAGED_COMMAND_ACK<T>( default, 0, null );
    
            value.CommandInfo = Marshal.PtrToStructure<T>(p);
            p += Marshal.SizeOf<T>();
            
            value.ErrorCode = Marshal.ReadInt32(p);
            p += 4;

            p += MarshalString.MarshalStringFromPtr( p, out value.Reason );
            
            return value;
        }

        /// <summary>
        /// CommandInfoSize is left out of both this comparison and GetHashCode.
        /// </summary>
        readonly bool IEquatable<UNMANAGED_COMMAND_ACK<T>>.Equals( UNMANAGED_COMMAND_ACK<T> other )
        {
            return StructConvert.Equals<T>( other.CommandInfo, CommandInfo )
                && other.ErrorCode == ErrorCode
                && other.Reason == Reason;
        }

        public override readonly bool Equals( object? obj )
        {
            return obj is UNMANAGED_COMMAND_ACK<T> other && ((IEquatable<UNMANAGED_COMMAND_ACK<T>>)this).Equals( other );
        }

        /// <summary>
        /// Goes through Equals(object), boxing right, and from there to the field comparison.
        /// </summary>
        public static bool operator ==( UNMANAGED_COMMAND_ACK<T> left, UNMANAGED_COMMAND_ACK<T> right )
        {
            return left.Equals( (object)right );
        }

        public static bool operator !=( UNMANAGED_COMMAND_ACK<T> left, UNMANAGED_COMMAND_ACK<T> right )
        {
            return !(left == right);
        }

        public override readonly int GetHashCode()
        {
            return HashCode.Combine( CommandInfo, ErrorCode, Reason );
        }
    }
}
