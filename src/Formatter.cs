/*
 * Converts objects to and from BinaryFormatter bytes for every network message. Deserialization
 * goes through a binder that resolves only the listed message and vector types. Any other type
 * name throws a SerializationException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public static class Formatter
{
    private sealed class AllowedTypesBinder : SerializationBinder
    {
        private static readonly HashSet<Type> allowedTypes = new HashSet<Type>
        {
            typeof(GameObjectData),
            typeof(GameObjectData[]),
            typeof(List<GameObjectData>),
            typeof(MovementObj),
            typeof(SerializableVector3),
            typeof(SerializableQuaternion)
        };

        /// <summary>
        /// Resolves the name as an assembly-qualified type; a name that doesn't resolve, or isn't
        /// in allowedTypes, throws.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (type == null || !allowedTypes.Contains(type))
                throw new SerializationException("Type not allowed: " + typeName);
            return type;
        }
    }

    public static byte[] ObjectToByteArray(object obj)
    {
        // Null in gives null out, here and in ByteArrayToObject.
        if (obj == null)
            return null;
        BinaryFormatter bf = new BinaryFormatter();
        using (MemoryStream ms = new MemoryStream())
        {
            bf.Serialize(ms, obj);
            return ms.ToArray();
        }
    }

    // Convert a byte array to an Object
    public static object ByteArrayToObject(byte[] obj)
    {
        if (obj == null)
            return null;
        using (MemoryStream ms = new MemoryStream())
        {
            ms.Write(obj, 0, obj.Length);
            // Rewinds after writing so deserialization starts at the first byte.
            ms.Seek(0, SeekOrigin.Begin);
            return StreamToObject(ms);
        }
    }

    public static object StreamToObject(Stream stream)
    {
        BinaryFormatter bf = new BinaryFormatter();
        bf.Binder = new AllowedTypesBinder();
        // Reads one object from the stream's current position and leaves Position just past it;
        // ClientPacketHandler relies on this to find where a TCP frame ends.
        return bf.Deserialize(stream);
    }
}
