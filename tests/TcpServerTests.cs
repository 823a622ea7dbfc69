/*
 * Tests for ShotTcpServer that talk to it over a real loopback socket. A free port is found, the
 * server is started on it, and a TcpClient connects with retries while the server begins
 * listening. The first test writes JSON messages and checks that shots and controls arrive at the
 * callbacks passed to the constructor, and that a bad message only logs a warning. The second
 * shows that results still reach a live client after earlier clients have closed or reset. Each
 * test stops the server in a finally block.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

public class TcpServerTests
{
    public static int FreePort()
    {
        // Port 0 lets the OS pick an unused port; the listener is stopped so the server can bind
        // that port next.
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public static TcpClient Connect(int port)
    {
        // Up to 50 attempts, 50 ms apart, give the server about 2.5 seconds to start listening.
        for (int i = 0; i < 50; i++)
        {
            try { return new TcpClient("127.0.0.1", port); }
            catch (SocketException) { Thread.Sleep(50); }
        }
        throw new TimeoutException("server did not listen");
    }

    public static string Read(NetworkStream stream, Func<string, bool> until, int timeoutMs = 5000)
    {
        var text = new StringBuilder();
        var buffer = new byte[65536];
        DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
        // Polls rather than blocking on Read, so the timeout holds even when no data comes; on
        // timeout it returns whatever text has arrived.
        while (DateTime.Now < end && !until(text.ToString()))
        {
            if (stream.DataAvailable) text.Append(Encoding.UTF8.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length)));
            else Thread.Sleep(20);
        }
        return text.ToString();
    }

    static void Send(NetworkStream stream, string json)
    {
        byte[] data = Encoding.UTF8.GetBytes(json);
        stream.Write(data, 0, data.Length);
        // The 200 ms wait keeps each Send a separate write in time, so the batched and split
        // messages below test how the server frames its input.
        Thread.Sleep(200);
    }

    [Fact]
    public void ShotsAndControlsReachTheirCallbacksBadJsonIsLoggedAndResultsReachTheClient()
    {
        var shots = new BlockingCollection<ShotData>();
        var controls = new BlockingCollection<ControlData>();
        var warnings = new ConcurrentQueue<string>();
        // Only warnings are kept; the handler is removed in the finally block so it does not
        // outlive this test.
        Application.LogCallback onLog = (text, stack, type) => { if (type == LogType.Warning) warnings.Enqueue(text); };
        Application.logMessageReceived += onLog;
        int port = FreePort();
        var server = new ShotTcpServer(port, shots.Add, controls.Add);
        server.Start();
        try
        {
            using TcpClient client = Connect(port);
            NetworkStream stream = client.GetStream();
            Send(stream, "{\"type\":\"shot\",\"shot\":{\"ballSpeed\":150.5,\"verticalLaunchAngle\":11,\"horizontalLaunchAngle\":-2,\"spinAxis\":5,\"spinSpeed\":2700}}");
            Send(stream, "{\"type\":\"control\",\"control\":{\"command\":4,\"state\":0}}");
            Send(stream, "{not json");
            Send(stream, "{\"type\":\"control\",\"control\":{\"command\":12,\"state\":2}}");
            // Two messages in one write, then one split across two writes.
            Send(stream, "{\"type\":\"control\",\"control\":{\"command\":2,\"state\":0}}{\"type\":\"control\",\"control\":{\"command\":3,\"state\":0}}");
            Send(stream, "{\"type\":\"control\",\"control\":{\"comm");
            Send(stream, "and\":5,\"state\":0}}");

            Assert.True(shots.TryTake(out ShotData shot, 3000));
            Assert.Equal(150.5f, shot.ballSpeed);
            Assert.Equal(-2f, shot.horizontalLaunchAngle);
            Assert.Equal(2700f, shot.spinSpeed);
            Assert.True(controls.TryTake(out ControlData control, 3000));
            // Command 4 in the second message comes back as ClubUp.
            Assert.Equal(ControlCommand.ClubUp, control.command);
            // The malformed third message must not drop the connection, or the fourth message
            // would never be delivered.
            Assert.True(controls.TryTake(out control, 3000), "the client stays connected after bad JSON");
            Assert.Equal(ControlCommand.ToggleMap, control.command);
            Assert.Equal(ControlDataState.Up, control.state);
            // Commands 2, 3 and 5 come from the batched write and the split write, in the order
            // they were sent.
            foreach (ControlCommand expected in new[] { ControlCommand.DistanceIncrease, ControlCommand.DistanceDecrease, ControlCommand.ClubDown })
            {
                Assert.True(controls.TryTake(out control, 3000));
                Assert.Equal(expected, control.command);
            }
            Assert.Contains(warnings, w => w.StartsWith("JSON Parsing Error"));

            // Settings go from server to client, so they are read back from the same stream.
            server.SendSettings();
            Assert.Contains("\"type\":\"settings\"", Read(stream, t => t.Contains("settings")));
        }
        finally
        {
            Application.logMessageReceived -= onLog;
            server.Stop();
        }
    }

    [Fact]
    public void ClientsThatHaveGoneAwayLeaveTheResultsToTheConnectedClient()
    {
        // Resets shared state before the ball is built, since the results sent below use it.
        Scene.Clear();
        GolfPhysics ball = Scene.Ball(Vector3.zero);
        int port = FreePort();
        var server = new ShotTcpServer(port, shot => { }, control => { });
        server.Start();
        try
        {
            Connect(port).Close();
            TcpClient reset = Connect(port);
            // A linger of zero makes Close reset the connection instead of closing it gracefully,
            // so the server has one client that closed and one that reset.
            reset.LingerState = new LingerOption(true, 0);
            reset.Close();
            // Gives the server time to notice both departures before the live client connects.
            Thread.Sleep(300);

            using TcpClient client = Connect(port);
            // Three results in a row, each matched by its own playerId, show the live client keeps
            // receiving them after the dead clients.
            for (int i = 1; i <= 3; i++)
            {
                server.SendShotResult(ball, Scene.Shot(100 + i, 12, 3000), "p" + i, new Club { name = "7 Iron" });
                string player = $"\"playerId\":\"p{i}\"";
                Assert.Contains(player, Read(client.GetStream(), t => t.Contains(player)));
            }
        }
        finally
        {
            server.Stop();
        }
    }
}
