/*
 * Runs the server's side of joining. Each accepted TCP client gets the next integer id, is sent
 * those 4 bytes, and waits in a concurrent map until a UDP hello with that id arrives.
 * NetworkProtocolHandler then queues EstablishClientConnection on the main thread. That method
 * spawns a player, records the hello's UDP endpoint and replies over TCP. It then swaps position
 * snapshots between the newcomer and the other connected clients.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

public class ConnectionManager : MonoBehaviour
{
    public static ConnectionManager Instance { get; private set; }

    private TcpListener tcp;
    /// <summary>
    /// Next id to hand out; ids start at 0 and only increase.
    /// </summary>
    private int id = 0;

    /// <summary>
    /// Accepted clients that haven't finished the UDP hello, keyed by id; it is concurrent because
    /// the accept callback writes to it off the main thread.
    /// </summary>
    private ConcurrentDictionary<int, TcpClient> waitingClients;
    public Dictionary<int, Client> connectedClients;

    NetworkProtocolHandler handler;

    void Awake()
    {
        connectedClients = new Dictionary<int, Client>();
        waitingClients = new ConcurrentDictionary<int, TcpClient>();
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(this);
        }
    }
    void Start()
    {
        handler = NetworkProtocolHandler.Handler;
        // Uses the listener that NetworkProtocolHandler started in its Awake, so that Awake must
        // run first.
        tcp = NetworkProtocolHandler.Handler.tcpListener;
        tcp.BeginAcceptTcpClient(TcpClientHandler, null);
    }
    private void TcpClientHandler(IAsyncResult async)
    {
        TcpClient client = tcp.EndAcceptTcpClient(async);
        byte[] idData = BitConverter.GetBytes(id);
        NetworkStream stream = client.GetStream();
        stream.Write(idData, 0, idData.Length);
        waitingClients.TryAdd(id, client);
        id++;
        // Each client gets its own receive buffer, passed with it as a tuple, so concurrent
        // receives don't share one array.
        byte[] buffer = new byte[handler.buffer.Length];
        client.Client.BeginReceive(buffer, 0, buffer.Length, SocketFlags.None, handler.TcpPacketHandler, (client, buffer));
        // Re-arms accepting; without it only the first client would be accepted.
        tcp.BeginAcceptTcpClient(TcpClientHandler, null);
    }
    public void EstablishClientConnection(object[] objects)
    {
        int id = (int)objects[0];
        IPEndPoint ep = (IPEndPoint)objects[1];

        try
        {
            // A missing id throws KeyNotFoundException, caught below. This also absorbs the
            // client's repeated hellos, because after the first one the id is no longer waiting.
            TcpClient client = waitingClients[id];
            GameObject player = SpawnHandler.Spawner.SpawnPlayer();

            connectedClients.Add(id,new Client
            {
                TcpClient = client,
                UdpEndPoint = ep,
                Player = player
            });
            waitingClients.TryRemove(id, out _);


            Debug.Log("Client connected.");

            GameObjectData data = new GameObjectData
            {
                Id = id,
                Quaternion = player.transform.rotation,
                Vector3 = player.transform.position
            };

            // Sent with no protocol prefix; ClientConnectionHandler deserializes it straight from
            // the stream as the handshake reply.
            byte[] buffer = Formatter.ObjectToByteArray(data);

            NetworkStream stream = client.GetStream();

            stream.Write(buffer, 0, buffer.Length);
            stream.Flush();

            SendOtherUsers(id, client);
        }
        catch (KeyNotFoundException)
        {
            Debug.Log($"Client refused connection. TcpClient with id {id} does not exist.");
        }

    }
    private void SendOtherUsers(int id, TcpClient client)
    {
        List<GameObjectData> datas = new List<GameObjectData>();
        // For each other connected client, this collects its snapshot for the newcomer. It also
        // tells that client about the newcomer with a protocol 0 frame.
        foreach(KeyValuePair<int, Client> pair in connectedClients.Where(x => !x.Key.Equals(id)))
        {
            datas.Add(new GameObjectData
            {
                Id = pair.Key,
                Quaternion = pair.Value.Player.transform.rotation,
                Vector3 = pair.Value.Player.transform.position
            });
            byte[] objData = Formatter.ObjectToByteArray(new GameObjectData
            {
                Id = id,
                Quaternion = connectedClients[id].Player.transform.rotation,
                Vector3 = connectedClients[id].Player.transform.position
            });
            objData = BitConverter.GetBytes((short)0).Concat(objData).ToArray();
            NetworkStream stream = pair.Value.TcpClient.GetStream();
            stream.BeginWrite(objData, 0, objData.Length, null, null);
        }
        if(datas.Count > 0)
        {
            // More than 8 others are sent as several protocol 1 frames of up to 8 entries each;
            // for example, 20 others give lists of 8, 8 and 4. One to 8 others go in a single list
            // below.
            if (datas.Count > 8)
            {
                List<GameObjectData> dataToSend = new List<GameObjectData>();

                for (int i = 0; i < datas.Count; i++)
                {
                    dataToSend.Add(datas[i]);
                    // A count above 7 means the batch holds 8.
                    if(dataToSend.Count > 7)
                    {
                        byte[] allData = Formatter.ObjectToByteArray(dataToSend);
                        Debug.Log(allData.Length);
                        allData = BitConverter.GetBytes((short)1).Concat(allData).ToArray();
                        NetworkStream stream = client.GetStream();
                        stream.BeginWrite(allData, 0, allData.Length, null, null);
                        dataToSend = new List<GameObjectData>();
                    }
                }
                if (dataToSend.Count > 0)
                {
                    byte[] allData = Formatter.ObjectToByteArray(dataToSend);
                    Debug.Log(allData.Length);
                    allData = BitConverter.GetBytes((short)1).Concat(allData).ToArray();
                    NetworkStream stream = client.GetStream();
                    stream.BeginWrite(allData, 0, allData.Length, null, null);
                }

                return;
            }
            byte[] byteData = Formatter.ObjectToByteArray(datas);
            Debug.Log(byteData.Length);
            byteData = BitConverter.GetBytes((short)1).Concat(byteData).ToArray();
            NetworkStream networkStream = client.GetStream();
            networkStream.BeginWrite(byteData, 0, byteData.Length, null, null);
        }
    }
}

/// <summary>
/// Server record for one connected client: its TCP connection, the UDP endpoint its hello came
/// from, and its spawned player. The endpoint is used both to check movement packets and to address
/// position updates.
/// </summary>
public struct Client
{
    public TcpClient TcpClient { get; set; }
    public IPEndPoint UdpEndPoint { get; set; }
    public GameObject Player { get; set; }
}
