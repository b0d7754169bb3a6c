using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public class ClientPacketHandler : MonoBehaviour
{
    public static ClientPacketHandler Handler;

    public byte[] buffer;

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
            Destroy(Handler);
        }
        buffer = new byte[1024];
    }
    public void TcpPacketHandler(IAsyncResult async)
    {
        TcpClient client = (TcpClient)async.AsyncState;
        int bytesRead = client.Client.EndReceive(async);
        if (bytesRead == 0) return;
        client.Client.BeginReceive(buffer, 0, buffer.Length, SocketFlags.None, TcpPacketHandler, client);

        if (bytesRead < 4) return;

        byte[] data = buffer.Take(bytesRead).ToArray();

        short protocol = BitConverter.ToInt16(data, 0);

        data = data.Skip(2).ToArray();

        switch (protocol)
        {
            case 0:
                GameObjectData obj = (GameObjectData)Formatter.ByteArrayToObject(data);
                InvokeMainThread.Instance.InvokeMethod(ClientUsersHandler.Instance.AddUser, new object[] { obj.Id, obj.Vector3, obj.Quaternion });
                break;
            case 1:
                List<GameObjectData> objs = (List<GameObjectData>)Formatter.ByteArrayToObject(data);
                InvokeMainThread.Instance.InvokeMethod(ClientUsersHandler.Instance.AddUsers, new object[] { objs });
                break;
        }
    }
    public void UdpPacketHandler(IAsyncResult async)
    {
        UdpClient client = (UdpClient)async.AsyncState;
        IPEndPoint ep = new IPEndPoint(IPAddress.Any, ConstantData.Port);

        byte[] data = client.EndReceive(async, ref ep);
        client.BeginReceive(UdpPacketHandler, client);
        
        short protocol = BitConverter.ToInt16(data, 0);

        data = data.Skip(2).ToArray();

        switch (protocol)
        {
            case 0:
                MovementObj movement = (MovementObj)Formatter.ByteArrayToObject(data);
                InvokeMainThread.Instance.InvokeMethod(objs => ClientUsersHandler.Instance.users[movement.Id].GetComponent<PlayerMovementHandler>().NewPosition(movement.Vector3), null);
                break;
        }
    }
}
