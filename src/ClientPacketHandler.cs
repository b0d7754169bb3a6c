/*
 * Receives server messages on socket callback threads and turns them into main-thread calls on
 * ClientUsersHandler. TCP data is a stream of frames, each a 2-byte protocol number followed by
 * one serialized object. Bytes of an incomplete frame are kept in a field until the next read
 * completes it. Each UDP datagram carries one frame, holding a player's new position from the
 * server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public class ClientPacketHandler : MonoBehaviour
{
    public static ClientPacketHandler Handler;

    public byte[] buffer;
    /// <summary>
    /// Unparsed tail of the TCP stream, carried from one TcpPacketHandler call to the next; starts
    /// empty.
    /// </summary>
    private byte[] received = new byte[0];

    public TcpClient tcpClient;
    public UdpClient udpClient;

    void Awake()
    {
        if (Handler == null)
        {
            Handler = this;
        }
        else
        {
            Destroy(this);
        }
        buffer = new byte[1024];
    }
    public void TcpPacketHandler(IAsyncResult async)
    {
        TcpClient client = (TcpClient)async.AsyncState;
        int bytesRead = client.Client.EndReceive(async);
        // Zero bytes means the server closed the connection; returning without BeginReceive ends
        // the loop.
        if (bytesRead == 0) return;

        byte[] data = received.Concat(buffer.Take(bytesRead)).ToArray();

        // Four bytes is the smallest length that is tried; anything shorter stays in received.
        while (data.Length >= 4)
        {
            short protocol = BitConverter.ToInt16(data, 0);

            MemoryStream stream = new MemoryStream(data, 2, data.Length - 2);
            object message;
            // Frames carry no length, so the object is decoded in place. A SerializationException
            // that consumed the whole stream means the object is cut off, and the loop stops to
            // wait for more bytes; other failures are not caught here.
            try
            {
                message = Formatter.StreamToObject(stream);
            }
            catch (SerializationException) when (stream.Position == stream.Length)
            {
                break;
            }
            // Drops the prefix plus the bytes the formatter read. For example, a 300-byte object
            // leaves Position at 300, so 302 bytes are skipped and the next frame starts at index
            // 0.
            data = data.Skip(2 + (int)stream.Position).ToArray();

            // Unity objects must be touched on the main thread, so user creation goes through
            // InvokeMainThread. A frame with an unknown protocol is consumed and ignored.
            switch (protocol)
            {
                case 0:
                    GameObjectData obj = (GameObjectData)message;
                    InvokeMainThread.Instance.InvokeMethod(ClientUsersHandler.Instance.AddUser, new object[] { obj.Id, obj.Vector3, obj.Quaternion });
                    break;
                case 1:
                    List<GameObjectData> objs = (List<GameObjectData>)message;
                    InvokeMainThread.Instance.InvokeMethod(ClientUsersHandler.Instance.AddUsers, new object[] { objs });
                    break;
            }
        }
        received = data;
        client.Client.BeginReceive(buffer, 0, buffer.Length, SocketFlags.None, TcpPacketHandler, client);
    }
    public void UdpPacketHandler(IAsyncResult async)
    {
        UdpClient client = (UdpClient)async.AsyncState;
        IPEndPoint ep = new IPEndPoint(IPAddress.Any, ConstantData.Port);

        byte[] data = client.EndReceive(async, ref ep);
        // Receiving is re-armed before parsing, so a datagram that fails to parse doesn't stop
        // later ones.
        client.BeginReceive(UdpPacketHandler, client);
        
        short protocol = BitConverter.ToInt16(data, 0);

        data = data.Skip(2).ToArray();

        switch (protocol)
        {
            case 0:
                MovementObj movement = (MovementObj)Formatter.ByteArrayToObject(data);
                // The vector is the server's new position for that id. An id missing from users
                // throws inside the queued call, which InvokeMainThread catches and logs.
                InvokeMainThread.Instance.InvokeMethod(objs => ClientUsersHandler.Instance.users[movement.Id].GetComponent<PlayerMovementHandler>().NewPosition(movement.Vector3), null);
                break;
        }
    }
}
