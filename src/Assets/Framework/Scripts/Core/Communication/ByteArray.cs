/*
 * Builds outgoing messages as a growing byte list and reads length-prefixed frames back out of it.
 * One read cursor is shared by readInt, readFloat, readString and enumerator, and each read moves
 * it forward. Numbers are written with BitConverter in the platform's byte order, and strings as
 * UTF-8 with no length or terminator. toBytes either returns the raw bytes or seals the message by
 * appending a timestamp and a 16-character MD5 tag, then prepending a 4-byte total length.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;

public class ByteArray
{
    /// <summary>
    /// Called once for each complete frame that enumerator finds, then once with null when no full
    /// frame remains.
    /// </summary>
    public delegate void foundARange( ByteArray result );

    List<Byte> buffer;

    int position;

    public ByteArray()
    {
        this.buffer = new List<byte>();
        this.position = 0;
    }

    public ByteArray( byte[] _buffer, int length )
    {
        // Copies only the first length bytes of _buffer, so a reused receive buffer with stale
        // bytes at its tail can be passed in.
        this.buffer = new List<byte>( _buffer ).GetRange( 0, length );
        this.position = 0;
    }

    public ByteArray( List<byte> list )
        : this()
    {
        this.buffer.AddRange( list );
    }

    public void cleanup()
    {
        position = 0;
        buffer.Clear();
    }

    public int count()
    {
        return buffer.Count;
    }


    public byte[] toBytes( bool needEncode = true )
    {
        return needEncode ? md5Encode() : buffer.ToArray();
    }

    public void appendBytes( byte[] _buffer, int length )
    {
        buffer.AddRange( new List<byte>( _buffer ).GetRange( 0, length ) );
    }

    /// <summary>
    /// Splits the buffer into frames whose first 4 bytes hold the frame's total size, header
    /// included, so a header of 12 yields an 8-byte packet. A partial frame is kept and the
    /// consumed frames before it are dropped, so bytes appended later can complete it.
    /// </summary>
    public void enumerator( foundARange callback )
    {
        while( true )
        {
            if( position >= buffer.Count )
            {
                buffer.Clear();
                position = 0;
                callback( null );
                break;
            }

            int start = position;
            var format_length = readInt();
            int length = format_length - 4;
            // A header shorter than 4 bytes makes readInt return 0, which gives length -4, so that
            // case also lands here and waits for more data.
            if( length <= 0 || ( position + length > buffer.Count ) )
            {
                position = start;
                if( position > 0 )
                {
                    buffer.RemoveRange( 0, position );
                    position = 0;
                }
                callback( null );
                break;
            }

            ByteArray packet = new ByteArray( buffer.GetRange( position, length ) );
            position += length;
            callback( packet );
        }
    }

    public void writeInt( int value )
    {
        buffer.AddRange( BitConverter.GetBytes( value ) );
    }

    public void writeInt( ReadSteamHandler.SERVER_CODE value )
    {
        buffer.AddRange( BitConverter.GetBytes( (int)value ) );
    }

    public void writeDouble( double value )
    {
        buffer.AddRange( BitConverter.GetBytes( value ) );
    }

    public void writeString( string value )
    {
        buffer.AddRange( System.Text.Encoding.UTF8.GetBytes( value ) );
    }

    public string debugInfo()
    {
        if( 4 >= buffer.Count )
            return "";
        // Reads the second int, the field just after the length prefix, as the message code.
        var debug_code = (ReadSteamHandler.SERVER_CODE)System.BitConverter.ToInt32( buffer.GetRange( 4, 4 ).ToArray(), 0 );
        return debug_code.ToString();
    }

    public float readFloat()
    {
        if( position + 4 > buffer.Count )
        {
            return 0;
        }
        float result = BitConverter.ToSingle( buffer.GetRange( position, 4 ).ToArray(), 0 );
        position += 4;
        return result;
    }

    public int readInt()
    {
        if( position + 4 > buffer.Count )
        {
            return 0;
        }
        int result = BitConverter.ToInt32( buffer.GetRange( position, 4 ).ToArray(), 0 );
        position += 4;
        return result;
    }

    public string readString( int length )
    {
        if( position + length > buffer.Count )
        {
            return null;
        }
        string result = System.Text.Encoding.UTF8.GetString( buffer.GetRange( position, length ).ToArray() );
        position += length;
        return result;
    }

    /// <summary>
    /// Changes buffer in place, so toBytes with encoding should run once per message. The tag is
    /// the last 16 hex digits of an MD5 over the body, the timestamp and AppConfig.tranformCode, in
    /// lowercase.
    /// </summary>
    byte[] md5Encode()
    {
        writeInt( Tools.convertDateTimeToSeconds( DateTime.Now ) );

        var total_list = new List<byte>( buffer );
        total_list.AddRange( System.Text.Encoding.UTF8.GetBytes( AppConfig.tranformCode ) );
        MD5 md5 = new MD5CryptoServiceProvider();
        string md5code = BitConverter.ToString( md5.ComputeHash( total_list.ToArray() ) ).Replace( "-", "" );

        writeString( md5code.Substring( md5code.Length - 16, 16 ).ToLower() );

        // The prefix counts itself, so a 30-byte body with its tag gives 34.
        int count = 4 + buffer.Count;
        buffer.InsertRange( 0, BitConverter.GetBytes( count ) );
        return buffer.ToArray();
    }
}
