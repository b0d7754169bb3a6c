/*
 * Movement message: from a client it holds an input direction, from the server a new absolute
 * position. Equality uses both id and vector, which ServerMovementHandler uses to drop duplicate
 * queued input.
 */
using System;
using UnityEngine;
[Serializable]
public struct MovementObj
{
    public SerializableVector3 Vector3 { get; set; }
    public int Id { get; set; }
    public override bool Equals(object obj)
    {
        return obj is MovementObj obj1 && Equals(obj1);
    }
    private bool Equals(MovementObj obj)
    {
        return Vector3.Equals(obj.Vector3) && obj.Id == Id;
    }
    public override int GetHashCode()
    {
        return Id;
    }
}
