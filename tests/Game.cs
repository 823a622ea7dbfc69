using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

/// <summary>
/// The example's scene and GameManager, started with a setup file and driven over TCP the way the
/// launch-monitor connector drives it.
/// </summary>
public sealed class Game : IDisposable
{
    public GameManager manager;
    public TcpClient client;
    public NetworkStream stream;
    public GolfPhysics ball => manager.golfBall.GetComponent<GolfPhysics>();
    public GameMode mode => manager.activeGame;
    public Player player => mode.GetActivePlayer();
    int controlsParsed;

    /// <summary>
    /// Starts the example's scene with one of the example's setup files, changed by edit; beforeStart
    /// may change the scene first.
    /// </summary>
    public Game(string setupFile, Func<string, string> edit = null, Action beforeStart = null)
    {
        Scene.Clear();
        string setup = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, setupFile));
        string path = Path.Combine(Path.GetTempPath(), $"setup-{Guid.NewGuid()}.json");
        File.WriteAllText(path, edit == null ? setup : edit(setup));
        int port = TcpServerTests.FreePort();
        manager = ExampleScene.Build(new[] { "game", "-setup", path, "-port", port.ToString() });
        beforeStart?.Invoke();
        FrameLoop.Step();
        if (manager.server == null) return;
        Application.logMessageReceived += CountControls;
        client = TcpServerTests.Connect(port);
        stream = client.GetStream();
    }

    public void Send(string json)
    {
        byte[] data = System.Text.Encoding.UTF8.GetBytes(json);
        stream.Write(data, 0, data.Length);
    }

    /// <summary>Steps frames, in real time, until the condition holds (the server's threads need time).</summary>
    public void WaitFor(Func<bool> condition, int timeoutMs = 5000)
    {
        DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
        while (!condition())
        {
            if (DateTime.Now > end) throw new TimeoutException();
            FrameLoop.Step();
            Thread.Sleep(5);
        }
    }

    void CountControls(string text, string stack, LogType type)
    {
        if (text.StartsWith("Parsed CONTROL")) Interlocked.Increment(ref controlsParsed);
    }

    /// <summary>Sends a control message, waits until the server has parsed it, and plays a frame.</summary>
    public void Control(ControlCommand command, ControlDataState state = ControlDataState.Pressed)
    {
        int before = controlsParsed;
        Send($"{{\"type\":\"control\",\"control\":{{\"command\":{(int)command},\"state\":{(int)state}}}}}");
        DateTime end = DateTime.Now.AddSeconds(5);
        while (controlsParsed == before && DateTime.Now < end) Thread.Sleep(5);
        // The callback runs just after the log line.
        Thread.Sleep(20);
        FrameLoop.Step();
    }

    /// <summary>Plays a shot and steps until the game has handled it (2 s after it ended).</summary>
    public void Shot(float mph, float vla, float rpm, float axis = 0f, float hla = 0f)
    {
        Send($"{{\"type\":\"shot\",\"shot\":{{\"ballSpeed\":{mph},\"verticalLaunchAngle\":{vla},\"horizontalLaunchAngle\":{hla},\"spinAxis\":{axis},\"spinSpeed\":{rpm}}}}}");
        WaitFor(() => ball.shotLaunched);
        if (!Scene.StepUntil(() => mode.handledShot)) throw new TimeoutException("shot not handled");
    }

    public void Dispose()
    {
        Application.logMessageReceived -= CountControls;
        FrameLoop.Reset();
        client?.Dispose();
    }
}
