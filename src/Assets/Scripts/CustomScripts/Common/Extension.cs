/*
 * Static extension helpers for dictionary and list edits, string joining and hex colors, and GZip
 * plus Base64 text compression. They also loosely convert parsed values to int, float and bool,
 * and copy fields by reflection between two objects of the same runtime type. Most helpers return
 * early or give a default on null or empty input instead of throwing. deepCopy calls itself for
 * nested reference fields.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System;
using System.IO;
using System.Text;
using Unity.IO.Compression;

public static class Extension
{
    /// <summary>
    /// The returned list holds every delegate in the target's invocation list, in call order.
    /// </summary>
    public static ArrayList invocationList( this Delegate target )
    {
        return new ArrayList( target.GetInvocationList() );
    }

    // some Dictionary extension methods
    public static void addRange<K, V>( this Dictionary<K, V> source, Dictionary<K, V> target )
    {
        if( null == source || null == target )
            return;

        // Entries of the argument are copied into the receiver and overwrite the values of keys it
        // already has.
        foreach( var tkey in target.Keys )
        {
            source[tkey] = target[tkey];
        }
    }

    public static void Add( this ArrayList target, params object[] list )
    {
        if( target == null || list == null )
            return;

        // The instance ArrayList.Add wins for a single argument, so this overload is reached only
        // when the call passes zero or several items.
        target.AddRange( list );
    }

    public static string join( this string target, params string[] values )
    {
        foreach( var value in values )
        {
            // "foo".join("a", "b") gives "fooab", and with no values the receiver comes back
            // unchanged.
            target += value;
        }
        return target;
    }

    public static string subStringTo( this string target, int toIndex )
    {
        // A null or empty string or a non-positive index comes back as is; an index past the end
        // makes Substring throw.
        if( string.IsNullOrEmpty( target ) || toIndex <= 0 )
            return target;
        return target.Substring( 0, toIndex );
    }

    public static byte[] toBytes( this string target )
    {
        return Encoding.UTF8.GetBytes( target );
    }

    public static string join( this string target, params int[] values )
    {
        foreach( var value in values )
        {
            target += value.ToString();
        }
        return target;
    }

    public static string toHexString( this Color32 color )
    {
        string result = "";
        // Alpha is left out, so (255, 128, 0, any) gives "FF8000".
        result += color.r.ToString( "X2" );
        result += color.g.ToString( "X2" );
        result += color.b.ToString( "X2" );
        return result;
    }

    public static Color toColor( this string hex )
    {
        // Accepts "RRGGBB" or "RRGGBBAA" after "0x" and "#" are removed, with alpha defaulting to
        // 255, so "#FF800080" gives orange at alpha 128. Fewer than six hex digits make Substring
        // throw.
        hex = hex.Replace( "0x", "" );
        hex = hex.Replace( "#", "" );
        byte a = 255;
        byte r = byte.Parse( hex.Substring( 0, 2 ), System.Globalization.NumberStyles.HexNumber );
        byte g = byte.Parse( hex.Substring( 2, 2 ), System.Globalization.NumberStyles.HexNumber );
        byte b = byte.Parse( hex.Substring( 4, 2 ), System.Globalization.NumberStyles.HexNumber );

        if( hex.Length == 8 )
        {
            a = byte.Parse( hex.Substring( 6, 2 ), System.Globalization.NumberStyles.HexNumber );
        }
        Color result = new Color32( r, g, b, a );
        return result;
    }

    public static string compress( this string target )
    {
        if( null == target || string.Empty == target )
            return null;

        var bytes = Encoding.UTF8.GetBytes( target );
        MemoryStream ms = new MemoryStream();
        // leaveOpen is true so ms survives the GZip close, which flushes the last compressed block
        // before ToArray reads it.
        using( var compressStream = new GZipStream( ms, Unity.IO.Compression.CompressionMode.Compress, true ) )
        {
            compressStream.Write( bytes, 0, bytes.Length );
            compressStream.Close();
        }
        byte[] buffer = ms.ToArray();
        ms.Close();
        return System.Convert.ToBase64String( buffer );
    }

    public static string decompress( this string target )
    {
        if( null == target || string.Empty == target )
            return null;

        // Turns spaces back into '+', which URL or form decoding makes out of Base64 text, before
        // decoding.
        target = target.Replace( " ", "+" );
        var bytes = System.Convert.FromBase64String( target );
        var ms = new MemoryStream( bytes );

        GZipStream gs = new GZipStream( ms, Unity.IO.Compression.CompressionMode.Decompress, true );
        MemoryStream msreader = new MemoryStream();
        byte[] buffer = new byte[4096];

        // Reads in 4096-byte chunks until Read returns 0.
        while( true )
        {
            int readCounter = gs.Read( buffer, 0, buffer.Length );
            if( readCounter <= 0 )
            {
                break;
            }
            msreader.Write( buffer, 0, readCounter );
        }

        gs.Close();
        ms.Close();

        msreader.Position = 0;
        buffer = msreader.ToArray();
        msreader.Close();
        return System.Text.Encoding.UTF8.GetString( buffer );
    }

    // some json tools
    // nothing to do with JsonData type
    public static int toInt( this object target )
    {
        var result = 0;
        // Strings go through TryParse, so "12" gives 12 and "abc" gives 0. Other values use
        // Convert.ToInt32, which gives 0 for null and throws for types it cannot convert.
        if( target is string )
        {
            result = 0;
            int.TryParse( target as string, out result );
            return result;
        }
        else
        {
            result = Convert.ToInt32( target );
        }
        return result;
    }

    public static float toFloat( this object target )
    {
        var result = 0f;
        if( target is string )
        {
            // Same rule as toInt: a string that cannot be parsed gives 0.
            result = 0f;
            float.TryParse( target as string, out result );
            return result;
        }
        else
        {
            result = Convert.ToSingle( target );
        }
        return result;
    }

    public static bool toBool( this object target )
    {
        bool result = false;
        // Only the exact strings "True" and "False" go through Convert.ToBoolean. Anything else is
        // true only when toInt gives 1, so "true" and 2 both give false.
        if( ( target as string ) == bool.TrueString || ( target as string ) == bool.FalseString )
        {
            result = Convert.ToBoolean( target );
        }
        else
        {
            var numb = toInt( target );
            result = 1 == numb ? true : false;
        }
        return result;
    }

    public static object popFront( this ArrayList target )
    {
        if( null == target || target.Count <= 0 )
            return null;

        var result = target[0];
        // Remove deletes the first matching item, which is the one at index 0.
        target.Remove( result );
        return result;
    }

    public static void ExceptWith<T>( this List<T> source, List<T> target )
    {
        if( target.Count <= 0 )
            return;

        // Removes every receiver element that the argument contains. i is stepped back after
        // RemoveAt so the element that shifted into slot i is checked too.
        for( int i = 0; i < source.Count; i++ )
        {
            if( target.Contains( source[i] ) )
            {
                source.RemoveAt( i );
                i--;
            }
        }
    }

    public static bool moveElement<T>( this List<T> target, int fromIndex, int toIndex )
    {
        // Moves only forward, by adjacent swaps, so [a,b,c,d] moved from 0 to 2 becomes [b,c,a,d].
        // Equal indexes return true with nothing changed. A swap that fails on an out-of-range
        // index returns false, and the earlier swaps stay done.
        if( fromIndex > toIndex )
            return false;

        for( int i = fromIndex; i < toIndex; i++ )
        {
            if( !target.swapElement( i, i + 1 ) )
                return false;
        }
        return true;
    }

    public static bool swapElement<T>( this List<T> target, int fromIndex, int toIndex )
    {
        // An empty list, equal indexes or any index outside 0..Count-1 returns false and changes
        // nothing.
        if( target.Count <= 0 ||
            fromIndex == toIndex ||
            fromIndex < 0 || fromIndex >= target.Count ||
            toIndex < 0 || toIndex >= target.Count )
            return false;

        T temp = target[fromIndex];
        target[fromIndex] = target[toIndex];
        target[toIndex] = temp;
        return true;
    }

    public static T random<T>( this List<T> target )
    {
        // An empty list gives default(T), which is null for reference types.
        if( target.Count <= 0 )
            return default( T );

        var index = Tools.random( 0, target.Count );
        return target[index];
    }

    public static void removeTouchListener( this ITouch target )
    {
        var scene = Director.Instance.getActiveSceneController();
        if( null != scene )
        {
            scene.removeTouchListener( target );
        }
    }

    public static Vector2 toVector2( this Vector3 target )
    {
        return new Vector2( target.x, target.y );
    }

    public static Vector3 toVector3( this Vector2 target )
    {
        // z becomes 0.
        return new Vector3( target.x, target.y );
    }

    public static void shallowCopy( this object target, object source )
    {
        if( target == null || source == null )
            return;

        // Fields are copied only between objects of the same runtime type; otherwise the target is
        // left untouched.
        if( target.GetType() != source.GetType() )
            return;

        var searchBindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        // Private fields declared in base classes are not included, and reference fields end up
        // shared between both objects.
        var infolist = source.GetType().GetFields( searchBindingFlags );
        foreach( var info in infolist )
        {
            var value = info.GetValue( source );
            if( null == value )
            {
                info.SetValue( target, null );
                continue;
            }
            else
            {
                info.SetValue( target, value );
            }
        }
    }

    public static void deepCopy( this object target, object source )
    {
        if( target == null || source == null )
            return;

        if( target.GetType() != source.GetType() )
            return;

        var searchBindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        var infolist = source.GetType().GetFields( searchBindingFlags );
        foreach( var info in infolist )
        {
            var value = info.GetValue( source );
            if( null == value )
            {
                info.SetValue( target, null );
            }
            else if( info.FieldType.IsValueType || info.FieldType.IsEnum || typeof( string ) == info.FieldType )
            {
                info.SetValue( target, value ); // simple value copy ignore array, any reference type must deep copy then assign
            }
            else
            {
                // Arrays and generic types are skipped, so the target keeps its own value for
                // those fields.
                if( info.FieldType.IsArray || info.FieldType.IsGenericType )
                    continue;

                // The field type needs a public parameterless constructor, and the new instance is
                // filled recursively before it is assigned.
                var cloneinstance = Activator.CreateInstance( info.FieldType );
                cloneinstance.deepCopy( value );
                info.SetValue( target, cloneinstance );
            }
        }
    }
}
