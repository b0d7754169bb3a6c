/*
 * Shared settings: the host clients connect to, the server bind address, one port for TCP and UDP,
 * tick rate and speed.
 */
using UnityEngine;

public static class ConstantData
{
    public static string ClientIpAddress = "server.example";
    public static string ServerIpAddress = "0.0.0.0";
    public static int Port = 35677;
    public static int Ticks = 20;
    public static float movementSpeed = 5f;
}
