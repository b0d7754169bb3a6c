/*
 * Drives a real server process with raw clients and checks what it hands out: ids, spawn points
 * along x, player lists, movement datagrams and log lines. Every test starts its own server on
 * ConstantData.Port, so parallel runs are turned off for the assembly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

public class ServerTests
{
    [Fact]
    public void AcceptsClientsAndHandsEachTheNextId()
    {
        using HostProcess server = new HostProcess("server");
        using RawClient first = new RawClient();
        using RawClient second = new RawClient();
        // Ids are expected from 0 upward in connection order.
        Assert.Equal(0, first.id);
        Assert.Equal(1, second.id);
    }

    [Fact]
    public void HelloSpawnsThePlayerAndTellsThePlayersAlreadyThere()
    {
        using HostProcess server = new HostProcess("server");
        using RawClient first = new RawClient();
        // The expected spawns run along x at height 1: the first at (0,1,0), the next at (1,1,0).
        Assert.Equal(new Vector3(0, 1, 0), (Vector3)first.Join().Vector3);
        using RawClient second = new RawClient();
        GameObjectData own = second.Join();
        Assert.Equal(new Vector3(1, 1, 0), (Vector3)own.Vector3);
        // The newcomer gets a protocol-1 list holding just the earlier player. That player gets
        // the newcomer's data under protocol 0.
        Assert.Equal(first.id, Assert.Single((List<GameObjectData>)second.Receive(1)).Id);
        Assert.Equal(own, (GameObjectData)first.Receive(0));
        server.WaitFor(log => log.Contains("Client connected."));
    }

    [Fact]
    public void MovementMovesThePlayerAtTheNextTickForEveryClient()
    {
        using HostProcess server = new HostProcess("server");
        using RawClient mover = new RawClient();
        mover.Join();
        using RawClient watcher = new RawClient();
        watcher.Join();
        mover.Move(mover.id, new Vector3(0, 0, 1));
        foreach (RawClient client in new[] { mover, watcher })
        {
            MovementObj moved = client.ReceiveMovement();
            Assert.Equal(mover.id, moved.Id);
            // After one tick moving along z from (0,1,0), z is expected to be 0.25, and the mover
            // gets the same datagram as the watcher.
            Assert.Equal(new Vector3(0, 1, 0.25f), (Vector3)moved.Vector3);
        }
    }

    [Fact]
    public void TextMessageIsLogged()
    {
        using HostProcess server = new HostProcess("server");
        using RawClient talker = new RawClient();
        // Protocol number 0 followed by ASCII text, sent over TCP.
        talker.tcp.GetStream().Write(BitConverter.GetBytes((short)0).Concat(Encoding.ASCII.GetBytes("Hello from a client")).ToArray());
        server.WaitFor(log => log.Contains("Hello from a client\n"));
    }

    [Fact]
    public void HelloWithAnIdNoWaitingClientHasIsRefusedAndSpawnsNoOne()
    {
        using HostProcess server = new HostProcess("server");
        using RawClient stranger = new RawClient();
        stranger.Hello(99);
        server.WaitFor(log => log.Contains("TcpClient with id 99 does not exist."));
        // The refused hello spawned no one, so the real hello still gets the first spawn point.
        Assert.Equal(new Vector3(0, 1, 0), (Vector3)stranger.Join().Vector3);
    }

    [Fact]
    public void MovementFromAnotherEndpointOrForAnUnknownIdMovesNoOneAndTwiceInATickCountsOnce()
    {
        using HostProcess server = new HostProcess("server");
        using RawClient mover = new RawClient();
        mover.Join();
        using RawClient other = new RawClient();
        other.Join();
        other.Move(mover.id, new Vector3(1, 0, 0));
        mover.Move(99, new Vector3(1, 0, 0));
        mover.Move(mover.id, new Vector3(0, 0, 1));
        // The first move names another client's id and the second an unknown id. Of the last two,
        // sent in one tick, only one datagram should follow, and none within the next second.
        mover.Move(mover.id, new Vector3(0, 0, 1));
        Assert.Equal(new Vector3(0, 1, 0.25f), (Vector3)mover.ReceiveMovement().Vector3);
        mover.udp.Client.ReceiveTimeout = 1000;
        Assert.Throws<SocketException>(() => mover.ReceiveMovement());
    }

    [Fact]
    public void ClientThatLeavesDoesNotStopTheServer()
    {
        using HostProcess server = new HostProcess("server");
        using (RawClient leaver = new RawClient())
        {
            leaver.Join();
        }
        Thread.Sleep(1000);
        using RawClient next = new RawClient();
        // The leaver's spawn point is not reused, so the next player still gets x 1.
        Assert.Equal(new Vector3(1, 1, 0), (Vector3)next.Join().Vector3);
    }

    [Fact]
    public void MoreThanEightPlayersReachANewcomerInBatchesOfEight()
    {
        using HostProcess server = new HostProcess("server");
        RawClient[] players = Enumerable.Range(0, 10).Select(i => new RawClient()).ToArray();
        try
        {
            foreach (RawClient player in players)
            {
                player.Join();
            }
            // The tenth player receives the nine players already there as two protocol-1 lists:
            // eight, then the rest, together covering ids 0 to 8.
            List<GameObjectData> batch = (List<GameObjectData>)players[9].Receive(1);
            List<GameObjectData> rest = (List<GameObjectData>)players[9].Receive(1);
            Assert.Equal(8, batch.Count);
            Assert.Equal(Enumerable.Range(0, 9), batch.Concat(rest).Select(p => p.Id).OrderBy(i => i));
        }
        finally
        {
            players.ToList().ForEach(p => p.Dispose());
        }
    }
}
