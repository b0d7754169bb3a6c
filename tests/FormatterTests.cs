/*
 * Round-trips each network message type through Formatter's byte form, and checks that a type
 * outside that set is refused.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;
using Xunit;

public class FormatterTests
{
    private static object RoundTrip(object message)
    {
        return Formatter.ByteArrayToObject(Formatter.ObjectToByteArray(message));
    }

    [Fact]
    public void TurnsEachNetworkTypeIntoBytesAndBack()
    {
        GameObjectData player = new GameObjectData { Id = 3, Vector3 = new Vector3(1, 2, 3), Quaternion = Quaternion.Euler(0, 90, 0) };
        MovementObj movement = new MovementObj { Id = 3, Vector3 = new Vector3(0, 0, -1) };
        Assert.Equal(player, RoundTrip(player));
        Assert.Equal(new[] { player }, (GameObjectData[])RoundTrip(new[] { player }));
        Assert.Equal(new List<GameObjectData> { player }, (List<GameObjectData>)RoundTrip(new List<GameObjectData> { player }));
        Assert.Equal(movement, RoundTrip(movement));
    }

    [Fact]
    public void RefusesATypeThatIsNotANetworkType()
    {
        // RoundTrip both writes and reads, so either step throwing SerializationException passes
        // the test.
        Assert.Throws<SerializationException>(() => RoundTrip(new List<int> { 1 }));
    }
}
