using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the host example's server or a client as its own process, as a user starts it, and reads what it prints.
public sealed class HostProcess : IDisposable
{
    private readonly Process process;
    private readonly BlockingCollection<string> lines = new BlockingCollection<string>();

    public HostProcess(params string[] args)
    {
        ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
        start.ArgumentList.Add(typeof(Program).Assembly.Location);
        args.ToList().ForEach(start.ArgumentList.Add);
        process = Process.Start(start);
        process.OutputDataReceived += (sender, e) => lines.Add(e.Data ?? "");
        process.BeginOutputReadLine();
    }

    public void HoldKeys(string keys)
    {
        process.StandardInput.WriteLine(keys);
        process.StandardInput.Flush();
    }

    // Waits until what is printed since the last blank line (a scene, or the log lines before it) is what the test wants.
    public void WaitFor(Func<string, bool> wanted)
    {
        using CancellationTokenSource timeout = new CancellationTokenSource(TimeSpan.FromSeconds(15));
        string printed = "";
        while (!wanted(printed))
        {
            string line = lines.Take(timeout.Token);
            printed = line == "" ? "" : printed + line + "\n";
        }
    }

    public void Dispose()
    {
        process.Kill();
        process.WaitForExit();
    }
}

// A client that speaks the game's protocol by hand, to see what the server sends.
public sealed class RawClient : IDisposable
{
    public readonly TcpClient tcp;
    public readonly UdpClient udp = new UdpClient("127.0.0.1", ConstantData.Port);
    public readonly int id;
    private byte[] pending = new byte[0];

    public RawClient()
    {
        for (int tries = 0; tcp == null; tries++)
        {
            try
            {
                tcp = new TcpClient("127.0.0.1", ConstantData.Port);
            }
            catch (SocketException) when (tries < 50)
            {
                Thread.Sleep(200);
            }
        }
        tcp.ReceiveTimeout = udp.Client.ReceiveTimeout = 5000;
        byte[] idData = new byte[4];
        tcp.GetStream().ReadExactly(idData);
        id = BitConverter.ToInt32(idData, 0);
    }

    public void Hello(int helloId)
    {
        SendUdp(0, BitConverter.GetBytes(helloId));
    }

    public GameObjectData Join()
    {
        Hello(id);
        return (GameObjectData)Receive(-1);
    }

    public void Move(int moveId, Vector3 direction)
    {
        SendUdp(1, Formatter.ObjectToByteArray(new MovementObj { Id = moveId, Vector3 = direction }));
    }

    public MovementObj ReceiveMovement()
    {
        IPEndPoint from = null;
        byte[] data = udp.Receive(ref from);
        Assert.Equal(0, BitConverter.ToInt16(data, 0));
        return (MovementObj)Formatter.ByteArrayToObject(data.Skip(2).ToArray());
    }

    // Takes the next message off the TCP stream: the answer to a hello has no protocol number (-1), the others have one.
    public object Receive(short protocol)
    {
        int skip = protocol < 0 ? 0 : 2;
        object message;
        while ((message = Decode(skip)) == null)
        {
            byte[] buffer = new byte[4096];
            pending = pending.Concat(buffer.Take(tcp.GetStream().ReadAtLeast(buffer, 1))).ToArray();
        }
        if (skip > 0)
        {
            Assert.Equal(protocol, BitConverter.ToInt16(pending, 0));
        }
        pending = pending.Skip(skip + Formatter.ObjectToByteArray(message).Length).ToArray();
        return message;
    }

    private object Decode(int skip)
    {
        try
        {
            return Formatter.ByteArrayToObject(pending.Skip(skip).ToArray());
        }
        catch (Exception)
        {
            return null;
        }
    }

    private void SendUdp(short protocol, byte[] data)
    {
        byte[] message = BitConverter.GetBytes(protocol).Concat(data).ToArray();
        udp.Send(message, message.Length);
    }

    public void Dispose()
    {
        tcp.Dispose();
        udp.Dispose();
    }
}
