// Host example: does Unity's part for the scripts in src/. It builds the server's or a client's scene in code,
// takes the held keys from standard input, runs the frames and prints the scene when a position changes.
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        // A second argument replaces ConstantData.ClientIpAddress before any component exists, in
        // either mode; with one argument the value is left as it is.
        if (args.Length > 1)
        {
            ConstantData.ClientIpAddress = args[1];
        }
        if (args.FirstOrDefault() == "server")
        {
            BuildServer();
        }
        else if (args.FirstOrDefault() == "client")
        {
            BuildClient();
        }
        else
        {
            Console.WriteLine("Usage: host server | host client [server address]");
            return;
        }
        // Console.ReadLine blocks and PlayerLoop.Run never returns, so keys are read on their own
        // thread. As a background thread it does not keep the process alive by itself.
        new Thread(ReadKeys) { IsBackground = true }.Start();
        string shown = "";
        Stopwatch sinceShown = Stopwatch.StartNew();
        PlayerLoop.Run(() =>
        {
            // One line per scene object, in creation order, e.g. "Main Camera (0.00, 1.00,
            // -10.00)".
            string scene = string.Concat(GameObject.scene.Select(o => o.name + " " + o.transform.position + "\n"));
            // The scene prints at most once a second. A change is not lost, because the comparison
            // repeats every frame and the latest scene prints once the second has passed.
            if (scene != shown && sinceShown.Elapsed.TotalSeconds >= 1)
            {
                // The scene already ends with a newline, so the extra one leaves a blank line that
                // marks where each printed scene ends.
                Console.Write(scene + "\n");
                shown = scene;
                sinceShown.Restart();
            }
        });
    }

    private static void BuildServer()
    {
        Add<InvokeMainThread>();
        Add<NetworkProtocolHandler>();
        Add<ConnectionManager>();
        // The prefab is made with prefab true, so it stays out of the scene list and never runs or
        // prints.
        SetField(Add<SpawnHandler>(), "prefab", new GameObject("Player", true));
        Add<ServerMovementHandler>();
    }

    private static void BuildClient()
    {
        GameObject camera = new GameObject("Main Camera");
        camera.transform.position = new Vector3(0, 1, -10);
        camera.AddComponent<Camera>();
        Add<InvokeMainThread>();
        Add<ClientPacketHandler>();
        ClientUsersHandler users = Add<ClientUsersHandler>();
        // Both user prefabs stay out of the scene. Instantiate gives each copy new components of
        // the same types, so MainUser copies get Movement and PlayerMovementHandler and OtherUser
        // copies only the latter.
        GameObject otherUser = new GameObject("OtherUser", true);
        otherUser.AddComponent<PlayerMovementHandler>();
        GameObject mainUser = new GameObject("MainUser", true);
        mainUser.AddComponent<Movement>();
        mainUser.AddComponent<PlayerMovementHandler>();
        SetField(users, "otherUserPrefab", otherUser);
        SetField(users, "mainUserPrefab", mainUser);
        Add<ClientConnectionHandler>();
    }

    private static T Add<T>() where T : Component
    {
        return new GameObject(typeof(T).Name).AddComponent<T>();
    }

    private static void SetField(Component component, string name, object value)
    {
        component.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);
    }

    private static void ReadKeys()
    {
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Each line replaces the whole set of held keys. For example, "wd" holds W and D, and
            // an empty line releases all of them.
            Input.keysHeld = line;
        }
        Input.keysHeld = "";
    }
}
