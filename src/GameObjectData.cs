/*
 * Wire types for player state. GameObjectData carries an id, rotation and position for spawn and
 * user-list messages. The two serializable structs hold plain float fields and convert implicitly
 * to and from Unity's Vector3 and Quaternion. That lets code assign transform values directly and
 * read them back as Unity types.
 */
using System;
using UnityEngine;
[Serializable]
public struct GameObjectData
{
    public int Id { get; set; }
    public SerializableQuaternion Quaternion { get; set; }
    public SerializableVector3 Vector3 { get; set; }
}
[Serializable]
public struct SerializableVector3
{
    public float x, y, z;

    public SerializableVector3(Vector3 v)
    {
        x = v.x;
        y = v.y;
        z = v.z;
    }

    public override bool Equals(object obj)
    {
        // Equality is exact per component with no tolerance; MovementObj's equality goes through
        // it.
        return obj is SerializableVector3 vector && Equals(vector);
    }

    private bool Equals(SerializableVector3 vector)
    {
        return vector.x == x && vector.y == y && vector.z == z;
    }
    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
    public static implicit operator Vector3(SerializableVector3 v)
    {
        return new Vector3(v.x, v.y, v.z);
    }
    public static implicit operator SerializableVector3(Vector3 v)
    {
        return new SerializableVector3(v);
    }

}
[Serializable]
public struct SerializableQuaternion
{
    public float x, y, z, w;
    public SerializableQuaternion(Quaternion q)
    {
        x = q.x;
        y = q.y;
        z = q.z;
        w = q.w;
    }
    public static implicit operator Quaternion(SerializableQuaternion quat)
    {
        return new Quaternion(quat.x, quat.y, quat.z, quat.w);
    }
    public static implicit operator SerializableQuaternion(Quaternion quat)
    {
        return new SerializableQuaternion(quat);
    }
}
