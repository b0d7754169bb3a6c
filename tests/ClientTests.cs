using System.Net.Sockets;
using UnityEngine;
using Xunit;

public class ClientTests
{
    [Fact]
    public void ClientShowsItsMainUserAtItsSpawnPointWithTheCameraAtItsX()
    {
        using HostProcess server = new HostProcess("server");
        using RawClient first = new RawClient();
        first.Join();
        using HostProcess client = new HostProcess("client", "127.0.0.1");
        client.WaitFor(scene => scene.Contains("MainUser(Clone) (1.00, 1.00, 0.00)") && scene.Contains("Main Camera (1.00, 1.00, -10.00)"));
    }

    [Fact]
    public void ClientShowsThePlayersAlreadyThereAndThoseWhoJoinAfterIt()
    {
        using HostProcess server = new HostProcess("server");
        using RawClient before = new RawClient();
        before.Join();
        using HostProcess client = new HostProcess("client", "127.0.0.1");
        client.WaitFor(scene => scene.Contains("OtherUser(Clone) (0.00, 1.00, 0.00)"));
        using RawClient after = new RawClient();
        after.Join();
        client.WaitFor(scene => scene.Contains("OtherUser(Clone) (0.00, 1.00, 0.00)") && scene.Contains("OtherUser(Clone) (2.00, 1.00, 0.00)"));
    }

    [Fact]
    public void HeldKeyMovesTheUserAndItsCameraToTheServersPosition()
    {
        using HostProcess server = new HostProcess("server");
        using RawClient watcher = new RawClient();
        watcher.Join();
        using HostProcess client = new HostProcess("client", "127.0.0.1");
        client.WaitFor(scene => scene.Contains("MainUser(Clone) (1.00, 1.00, 0.00)"));
        client.HoldKeys("w");
        Vector3 reached = watcher.ReceiveMovement().Vector3;
        client.HoldKeys("");
        watcher.udp.Client.ReceiveTimeout = 1000;
        try
        {
            while (true)
            {
                reached = watcher.ReceiveMovement().Vector3;
            }
        }
        catch (SocketException)
        {
        }
        Assert.True(reached.z > 0);
        client.WaitFor(scene => scene.Contains("MainUser(Clone) " + reached) && scene.Contains("Main Camera " + (reached + new Vector3(0, 0, -10))));
    }
}
