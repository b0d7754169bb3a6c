/*
 * Applies queued movement input on the server at a fixed tick and broadcasts the results. Every
 * 1/Ticks seconds the coroutine drains the queue and moves each sender's player. It sends each new
 * position over UDP as protocol 0 to every connected client, including the sender.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ServerMovementHandler : MonoBehaviour
{
    private ConcurrentQueue<MovementObj> queuedMovement;
    public static ServerMovementHandler Instance;
    void Awake()
    {
        if(Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(this);
        }
        queuedMovement = new ConcurrentQueue<MovementObj>();
        StartCoroutine(MovePlayers());
    }

    private IEnumerator MovePlayers(){
        while (true)
        {
            while(queuedMovement.TryDequeue(out MovementObj mov))
            {
                GameObject player = ConnectionManager.Instance.connectedClients[mov.Id].Player;
                // Scaled per tick: with speed 5 and 20 ticks, direction (1, 0, 1) moves the player
                // by (0.25, 0, 0.25).
                player.transform.position += (Vector3)mov.Vector3 * ConstantData.movementSpeed * (1f / ConstantData.Ticks);

                byte[] bytes = Formatter.ObjectToByteArray(new MovementObj
                {
                    Id =mov.Id,
                    Vector3 = player.transform.position
                });
                byte[] message = BitConverter.GetBytes((short)0).Concat(bytes).ToArray();
                foreach (var o in ConnectionManager.Instance.connectedClients)
                {
                    NetworkProtocolHandler.Handler.udpClient.Send(message, message.Length, o.Value.UdpEndPoint);
                }
            }
            yield return new WaitForSeconds(1f / ConstantData.Ticks);
        }
    }


    public void AddMovement(MovementObj movement)
    {
        // An input equal to one still in the queue is dropped. So a client sending every frame
        // gets at most one step per distinct direction each tick.
        if(!queuedMovement.Contains(movement))
            queuedMovement.Enqueue(movement);
    }
}
