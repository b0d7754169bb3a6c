/*
 * Keeps the client's map from server-assigned id to player GameObject and creates those objects
 * from network data. Each method takes one object array so it fits the InvokeMainThread delegate.
 * The array holds an id, a SerializableVector3 and a SerializableQuaternion, or for AddUsers a
 * single list.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using UnityEngine;

public class ClientUsersHandler : MonoBehaviour
{
    public static ClientUsersHandler Instance;
    public Dictionary<int, GameObject> users;

    [SerializeField] private GameObject otherUserPrefab;
    [SerializeField] private GameObject mainUserPrefab;

    public int ClientId;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(this);
        }
        users = new Dictionary<int, GameObject>();
    }

    public void AddUser(object[] data)
    {
        // users.Add throws on an id that is already present, so each id can be added once.
        int id = (int)data[0];
        // Implicit conversions turn the wire structs into Unity types.
        Vector3 position = (SerializableVector3)data[1];
        Quaternion rotation = (SerializableQuaternion)data[2];

        GameObject user = Instantiate(otherUserPrefab, position, rotation);
        users.Add(id, user);
    }
    public void AddUsers(object[] data)
    {
        List<GameObjectData> allPlayers = (List<GameObjectData>)data[0];

        foreach(GameObjectData player in allPlayers)
        {
            AddUser(new object[] { player.Id, player.Vector3, player.Quaternion });
        }
    }
    public void CreateMainUser(object[] data)
    {
        int id = (int)data[0];
        Vector3 position = (SerializableVector3)data[1];
        Quaternion rotation = (SerializableQuaternion)data[2];

        GameObject user = Instantiate(mainUserPrefab, position, rotation);
        // ClientId is the id Movement stamps on outgoing input.
        ClientId = id;
        users.Add(id, user);
    }
}
