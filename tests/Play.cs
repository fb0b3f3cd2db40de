using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A game played from the start, as the README's commands play it: the house scene loaded by the
/// example host, the player's keys and waits, and what the game printed meanwhile.
/// </summary>
public sealed class Play : IDisposable
{
    private readonly Host host = new Host();
    private readonly StringWriter output = new StringWriter();
    private readonly TextWriter console = Console.Out;

    /// <summary>Starts the house; unless asked to stay in the menu, plays through the menu and the intro.</summary>
    public Play(bool throughMenu = true)
    {
        Console.SetOut(output);
        host.Start();
        if (throughMenu) Do("wait 0.5", "press Enter", "wait 2", "press Space", "wait 4", "press Enter", "wait 2");
    }

    /// <summary>Runs the commands; returns what the game printed while they ran.</summary>
    public string Do(params string[] commands)
    {
        int start = output.GetStringBuilder().Length;
        foreach (string command in commands) host.Execute(command);
        return output.GetStringBuilder().ToString(start, output.GetStringBuilder().Length - start);
    }

    public string Screen() => Do("screen");

    public static T Find<T>() where T : UnityEngine.Object =>
        UnityEngine.Object.FindObjectsByType<T>(FindObjectsInactive.Include, FindObjectsSortMode.None).First();

    public static GameObject Named(string name) =>
        UnityEngine.Object.FindObjectsByType<GameObject>(FindObjectsInactive.Include, FindObjectsSortMode.None).First(g => g.name == name);

    public static Vector3 PlayerPosition => Named("Игрок").transform.position;

    public void Dispose() => Console.SetOut(console);
}
