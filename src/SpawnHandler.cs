/*
 * Spawns server-side player objects in a row with no rotation: the first at (0, 1, 0), each later
 * one 1 unit further along x.
 */
using UnityEngine;

public class SpawnHandler : MonoBehaviour
{
    public static SpawnHandler Spawner;
    [SerializeField] private GameObject prefab;

    private Vector3 spawnPosition;

    void Awake()
    {
        if (Spawner == null)
        {
            Spawner = this;
        }
        else
        {
            Destroy(this);
        }
        spawnPosition = new Vector3(0, 1f, 0f);
    }

    public GameObject SpawnPlayer()
    {
        GameObject player = Instantiate(prefab, spawnPosition, Quaternion.Euler(0, 0, 0));
        spawnPosition += new Vector3(1, 0f, 0f);
        return player;
    }
}
