/*
 * Owns the server's sockets: a TCP listener and a UDP socket on the same port. A UDP datagram
 * starts with a 2-byte protocol number, where 0 is a client's hello carrying its 4-byte id and 1
 * is movement input. Both are passed to main-thread code through InvokeMainThread. Per-client TCP
 * reads are handled here too, logging protocol 0 payloads as ASCII text.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

public class NetworkProtocolHandler : MonoBehaviour
{
    public UdpClient udpClient;
    public TcpListener tcpListener;
    public byte[] buffer;

    public static NetworkProtocolHandler Handler { get; private set; }

    void Awake()
    {
        if (Handler == null)
        {
            Handler = this;
        }
        else
        {
            Destroy(this);
            // Returning keeps a duplicate instance from binding the port a second time; the null
            // checks in OnDestroy cover that instance.
            return;
        }
        tcpListener = new TcpListener(IPAddress.Parse(ConstantData.ServerIpAddress), ConstantData.Port);
        tcpListener.Start();

        udpClient = new UdpClient(ConstantData.Port);
        udpClient.BeginReceive(UdpPacketHandler, null);

        buffer = new byte[1024];
    }
    void OnDestroy()
    {
        tcpListener?.Stop();
        udpClient?.Close();
    }
    private void UdpPacketHandler(IAsyncResult async)
    {
        Debug.Log("Received packet.");
        IPEndPoint ep = new IPEndPoint(IPAddress.Any, ConstantData.Port);

        byte[] data = udpClient.EndReceive(async, ref ep);
        // Re-armed at once, so later datagrams keep arriving even if this one fails to parse.
        udpClient.BeginReceive(UdpPacketHandler, null);

        short protocol = BitConverter.ToInt16(data, 0);

        data = data.Skip(2).ToArray();

        switch (protocol)
        {
            case 0:
                // ep now holds the sender's address and port, which becomes that client's recorded
                // UDP endpoint.
                InvokeMainThread.Instance.InvokeMethod(ConnectionManager.Instance.EstablishClientConnection, new object[] { BitConverter.ToInt32(data, 0), ep });
                break;
            case 1:
                MovementObj movement = (MovementObj)Formatter.ByteArrayToObject(data);
                InvokeMainThread.Instance.InvokeMethod(objs =>
                {
                    // Input counts only for a connected id, and only when it comes from the
                    // endpoint that completed that id's hello. The check runs on the main thread
                    // with the other uses of connectedClients.
                    if (ConnectionManager.Instance.connectedClients.TryGetValue(movement.Id, out Client sender) && sender.UdpEndPoint.Equals(ep))
                    {
                        ServerMovementHandler.Instance.AddMovement(movement);
                    }
                }, null);
                break;
            case 2:
            case 3:
                break;
        }
    }
    public void TcpPacketHandler(IAsyncResult async)
    {
        (TcpClient client, byte[] buffer) = ((TcpClient, byte[]))async.AsyncState;
        int bytesRead = client.Client.EndReceive(async);
        // Zero bytes means the client closed; receiving stops for it.
        if (bytesRead == 0)
        {
            return;
        }
        // Copies the bytes first, because the same buffer goes to the next BeginReceive just
        // below.
        byte[] data = buffer.Take(bytesRead).ToArray();
        client.Client.BeginReceive(buffer, 0, buffer.Length, SocketFlags.None, TcpPacketHandler, (client, buffer));

        // A read under 2 bytes has no protocol number and is dropped.
        if(bytesRead < 2)
        {
            return;
        }

        short protocol = BitConverter.ToInt16(data, 0);

        data = data.Skip(2).ToArray();


        if (protocol == 0)
        {
            Debug.Log(Encoding.ASCII.GetString(data));
        }
    }
}
