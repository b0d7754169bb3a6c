/*
 * Reads WASD each frame on the local player and, while any key is held, sends the direction to the
 * server over UDP. The player's position comes back from the server rather than being set here. It
 * also pins the main camera to the player.
 */
using System;
using System.Linq;
using UnityEngine;

public class Movement : MonoBehaviour
{
    ClientPacketHandler packetHandler;
    Vector3 movement;
    void Start()
    {
        packetHandler = ClientPacketHandler.Handler;
        Camera.main.transform.position = new Vector3(transform.position.x, Camera.main.transform.position.y, Camera.main.transform.position.z);
        // After its x is aligned with the player, parenting makes the camera follow it.
        Camera.main.transform.parent = transform;
    }
    void Update()
    {
        // Later checks overwrite earlier ones on the same axis, so S beats W and D beats A; W and
        // D together give (1, 0, 1).
        movement = new Vector3(0,0,0);
        if (Input.GetKey(KeyCode.W))
        {
            movement.z = 1;
        }
        if (Input.GetKey(KeyCode.A))
        {
            movement.x = -1;
        }
        if (Input.GetKey(KeyCode.D))
        {
            movement.x = +1;
        }
        if (Input.GetKey(KeyCode.S))
        {
            movement.z = -1;
        }
        if (movement.x != 0 | movement.y != 0 | movement.z != 0)
        {
            byte[] movementData = Formatter.ObjectToByteArray(new MovementObj
            {
                Vector3 = movement,
                Id = ClientUsersHandler.Instance.ClientId
            });
            // Protocol 1 on the server's UDP socket is movement; the vector is a direction that
            // the server scales, not a position.
            byte[] message = BitConverter.GetBytes((short)1).Concat(movementData).ToArray();
            packetHandler.udpClient.Send(message, message.Length);
        }
    }
}
