/*
 * Runs the host example as separate processes and checks the scenes the client prints. Raw clients
 * join a real server first, which fixes the client's own id and spawn point. In one test, the test
 * itself plays the server on ConstantData.Port, so it controls when the hello is answered.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

public class ClientTests
{
    [Fact]
    public void ClientShowsItsMainUserAtItsSpawnPointWithTheCameraAtItsX()
    {
        using HostProcess server = new HostProcess("server");
        using RawClient first = new RawClient();
        // The raw client takes id 0 and x 0. The host client therefore spawns at x 1, and its
        // camera moves from x 0 to x 1.
        first.Join();
        using HostProcess client = new HostProcess("client", "127.0.0.1");
        client.WaitFor(scene => scene.Contains("MainUser(Clone) (1.00, 1.00, 0.00)") && scene.Contains("Main Camera (1.00, 1.00, -10.00)"));
    }

    [Fact]
    public void ClientShowsThePlayersAlreadyThereInBothBatchesAndThoseWhoJoinAfterIt()
    {
        using HostProcess server = new HostProcess("server");
        // Nine players already there are more than the batch of eight a newcomer receives, so
        // showing x 0 to 8 needs both batches.
        RawClient[] before = Enumerable.Range(0, 9).Select(i => new RawClient()).ToArray();
        try
        {
            foreach (RawClient player in before)
            {
                player.Join();
            }
            using HostProcess client = new HostProcess("client", "127.0.0.1");
            client.WaitFor(scene => Enumerable.Range(0, 9).All(x => scene.Contains("OtherUser(Clone) (" + x + ".00, 1.00, 0.00)")));
            using RawClient after = new RawClient();
            after.Join();
            // The host client's own user took id 9, so this later raw client is expected at x 10.
            client.WaitFor(scene => scene.Contains("OtherUser(Clone) (0.00, 1.00, 0.00)") && scene.Contains("OtherUser(Clone) (10.00, 1.00, 0.00)"));
        }
        finally
        {
            before.ToList().ForEach(p => p.Dispose());
        }
    }

    [Fact]
    public void ClientSaysHelloAgainUntilAnsweredAndGoesOnAfterAMovementForAUserItDoesNotKnow()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, ConstantData.Port);
        listener.Start();
        try
        {
            using UdpClient udp = new UdpClient(ConstantData.Port);
            udp.Client.ReceiveTimeout = 5000;
            using HostProcess client = new HostProcess("client", "127.0.0.1");
            using TcpClient tcp = listener.AcceptTcpClient();
            // Hands the client id 4 as four raw bytes, as the server does on accept, and leaves
            // its hello unanswered for now.
            tcp.GetStream().Write(BitConverter.GetBytes(4));
            IPEndPoint from = null;
            byte[] lostHello = udp.Receive(ref from);
            // Two identical datagrams show that the unanswered hello is sent again.
            Assert.Equal(lostHello, udp.Receive(ref from));
            tcp.GetStream().Write(Formatter.ObjectToByteArray(new GameObjectData { Id = 4 }));
            // Protocol 0 followed by a MovementObj for id 7, which the client does not know yet.
            // The spawn of id 7, sent later over TCP, must still be shown.
            byte[] movement = BitConverter.GetBytes((short)0).Concat(Formatter.ObjectToByteArray(new MovementObj { Id = 7 })).ToArray();
            udp.Send(movement, movement.Length, from);
            Thread.Sleep(500);
            tcp.GetStream().Write(BitConverter.GetBytes((short)0).Concat(Formatter.ObjectToByteArray(new GameObjectData { Id = 7, Vector3 = new Vector3(3, 1, 0) })).ToArray());
            client.WaitFor(scene => scene.Contains("OtherUser(Clone) (3.00, 1.00, 0.00)"));
        }
        finally
        {
            listener.Stop();
        }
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
        // After the key is released, datagrams are read until a second passes without one and the
        // timeout throws. At that point, reached holds the last position the server sent, and W
        // must have moved it toward positive z.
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
        // The camera keeps its -10 z offset. For example, if reached is (1.00, 1.00, 0.50), the
        // camera should show (1.00, 1.00, -9.50).
        client.WaitFor(scene => scene.Contains("MainUser(Clone) " + reached) && scene.Contains("Main Camera " + (reached + new Vector3(0, 0, -10))));
    }
}
