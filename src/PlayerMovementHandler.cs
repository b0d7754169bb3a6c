/*
 * Moves a client-side player toward the latest position the server sent through NewPosition. When
 * it is more than 0.05 units away it snaps there; otherwise it steps toward it by movementSpeed
 * times the physics step.
 */
using UnityEngine;

public class PlayerMovementHandler : MonoBehaviour
{
    private Vector3 currentPosition;
    void Awake()
    {
        currentPosition = transform.position;
    }
    void FixedUpdate()
    {
        if(Vector3.Distance(transform.position, currentPosition) > 0.05f)
        {
            transform.position = currentPosition;
        }
        if(transform.position != currentPosition)
        {
            transform.position += Vector3.Normalize(currentPosition - transform.position) * ConstantData.movementSpeed * Time.fixedDeltaTime;
        }
    }
    public void NewPosition(Vector3 vector)
    {
        currentPosition = vector;
    }
}
