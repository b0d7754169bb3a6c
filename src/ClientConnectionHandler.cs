/*
 * Runs the client's side of joining synchronously when the object wakes. It reads its id from the
 * server over TCP, then repeats a UDP hello until the server answers on TCP. It spawns the local
 * player from that reply, then starts the asynchronous TCP and UDP receive loops that
 * ClientPacketHandler handles.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

public class ClientConnectionHandler : MonoBehaviour
{
    private TcpClient tcp;
    private UdpClient udp;
    void Awake()
    {
        byte[] readbuffer = new byte[4];
        tcp = new TcpClient(ConstantData.ClientIpAddress, ConstantData.Port);
        NetworkStream stream = tcp.GetStream();
        // The server's first TCP write is the 4-byte integer id it assigned to this client.
        stream.Read(readbuffer, 0, 4);

        udp = new UdpClient(ConstantData.ClientIpAddress, ConstantData.Port);

        // Hello packet: protocol 0 as a 2-byte short followed by the 4 id bytes, 6 bytes in all.
        byte[] message = BitConverter.GetBytes((short)0).Concat(readbuffer).ToArray();
        // UDP can drop the hello, so it is resent until the TCP socket has data to read; Poll
        // waits up to 1,000,000 microseconds, so there is about one send per second.
        do
        {
            udp.Send(message, message.Length);
        }
        while (!tcp.Client.Poll(1000000, SelectMode.SelectRead));

        // This reply is a bare GameObjectData with no protocol prefix, unlike the TCP frames that
        // follow.
        GameObjectData objData = (GameObjectData)Formatter.StreamToObject(stream);

        ClientUsersHandler.Instance.CreateMainUser(new object[] { objData.Id, objData.Vector3, objData.Quaternion });

        udp.BeginReceive(ClientPacketHandler.Handler.UdpPacketHandler, udp);

        // Both receive loops use ClientPacketHandler's singleton and buffer, and CreateMainUser
        // uses ClientUsersHandler's, so their Awake must already have run.
        tcp.Client.BeginReceive(ClientPacketHandler.Handler.buffer, 0, ClientPacketHandler.Handler.buffer.Length, SocketFlags.None, ClientPacketHandler.Handler.TcpPacketHandler, tcp);
    }
    private void Start()
    {
        // Movement sends input through udpClient, so these must be assigned before its Update
        // runs.
        ClientPacketHandler.Handler.tcpClient = tcp;
        ClientPacketHandler.Handler.udpClient = udp;
    }
}
