using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using LorviBex.OpenGolfSim.Tools;

[Serializable]
public class ReceivedJsonData
{
    public string type; // Will be "shot" or "control"
    public ShotData shot;
    public ControlData control;
}

public class ShotTcpServer
{
    public int port;
    /// <summary>
    /// Set by SendShotResult and cleared by ResetShotResult; nothing in this class reads it.
    /// </summary>
    public bool isResultSent = false;

    /// <summary>
    /// Declared volatile so that the change Stop makes is seen by the listener and client loops
    /// running on other threads.
    /// </summary>
    volatile bool running;
    System.Action<ShotData> enqueueShotCallback;
    System.Action<ControlData> enqueueControlCallback;


    TcpListener listener;
    Thread thread;
    /// <summary>
    /// Shared by every client thread: each message goes to whichever client thread dequeues it
    /// first.
    /// </summary>
    Queue<string> outgoingMessageQueue = new Queue<string>();

    public ShotTcpServer(int port, System.Action<ShotData> _enqueueShotCallback, System.Action<ControlData> _enqueueControlCallback)
    {
        this.port = port;
        this.enqueueShotCallback = _enqueueShotCallback;
        this.enqueueControlCallback = _enqueueControlCallback;
    }

    public void Start()
    {
        running = true;
        thread = new Thread(Listen);
        thread.IsBackground = true;
        thread.Start();
        Debug.Log("TCP Server started on port " + port);
    }

    public void Stop()
    {
        running = false;
        // Null-conditional, because the listener is created on the listener thread and may not
        // exist yet.
        listener?.Stop();
        // Join returns once the listen loop sees running as false, which can take up to one 100 ms
        // sleep.
        thread?.Join();
        Debug.Log("TCP Server stopped.");
    }

    void Listen()
    {
        IPAddress localAddr = IPAddress.Parse("127.0.0.1");
        listener = new TcpListener(localAddr, port);
        listener.Start();
        Debug.Log("TCP Server started");

        while (running)
        {
            // Checking Pending keeps the loop from blocking in AcceptTcpClient, so it can still
            // see running turn false.
            if (listener.Pending())
            {
                TcpClient client = listener.AcceptTcpClient();
                Thread clientThread = new Thread(() => HandleClient(client));
                clientThread.IsBackground = true;
                clientThread.Start();
            }

            Thread.Sleep(100);
        }
    }

    void HandleClient(TcpClient client)
    {
        NetworkStream stream = client.GetStream();
        byte[] buffer = new byte[4096];
        // Received text that does not yet hold a whole message waits here for the next read.
        string pending = "";

        try
        {
            while (running && client.Connected)
            {
                // First, send any queued messages
                lock (outgoingMessageQueue)
                {
                    while (outgoingMessageQueue.Count > 0)
                    {
                        string msg = outgoingMessageQueue.Dequeue();
                        Debug.Log("Client thread: Sending outgoing message: " + msg);
                        byte[] data = System.Text.Encoding.UTF8.GetBytes(msg);
                        // The write happens while the lock is held, so a sender enqueuing at the
                        // same moment waits until the write finishes.
                        stream.Write(data, 0, data.Length);
                    }
                }

                // Try reading. A closed connection also polls as readable, and its read returns 0 bytes.
                if (client.Client.Poll(0, SelectMode.SelectRead))
                {
                    // A read may hold several messages, or part of one: each whole JSON object is
                    // parsed on its own, and an unfinished one waits for the next read.
                    int bytesRead = stream.Read(buffer, 0, buffer.Length);
                    // Zero bytes means the peer closed the connection, and the break ends this
                    // client's loop.
                    if (bytesRead > 0)
                    {
                        pending += System.Text.Encoding.UTF8.GetString(buffer, 0, bytesRead);
                        foreach (string message in TakeMessages(ref pending))
                        {
                            Debug.Log("Message " + message);
                            try {
                                ReceivedJsonData receivedData = JsonUtility.FromJson<ReceivedJsonData>(message);
                                Debug.Log(receivedData?.type);
                                Debug.Log(JsonUtility.ToJson(receivedData));
                                if (receivedData != null)
                                {
                                    // A message whose type is neither "shot" nor "control" is
                                    // dropped without a log line.
                                    if (receivedData.type == "shot")
                                    {
                                        Debug.Log($"Parsed SHOT: (ballSpeed={receivedData.shot.ballSpeed})");
                                        enqueueShotCallback(receivedData.shot);
                                    } else if (receivedData.type == "control")
                                    {
                                        Debug.Log($"Parsed CONTROL: (command={receivedData.control.command},state={receivedData.control.state})");
                                        enqueueControlCallback(receivedData.control);
                                    }
                                } else
                                {
                                    Debug.LogWarning("Received message is not valid JSON for ReceivedJsonData.");
                                }
                            }
                            catch (System.Exception e)
                            {
                                Debug.LogWarning("JSON Parsing Error: " + e.Message);
                            }
                        }
                    }
                    else
                    {
                        break;
                    }
                }

                Thread.Sleep(50); // Sleep a little to avoid busy-looping
            }
        }
        catch (System.Exception e)
        {
            // The client has gone away: only this client's thread ends.
            Debug.LogWarning("Client thread: connection lost: " + e.Message);
        }

        // Reached after a closed peer, after running turns false, or after a caught exception.
        client.Close();
    }

    /// <summary>
    /// Takes each whole JSON object from the front of pending and leaves an unfinished one there.
    /// Text outside an object, or an object that a new one breaks off, is taken as it stands, so
    /// that its parse error is logged.
    /// </summary>
    static List<string> TakeMessages(ref string pending)
    {
        List<string> messages = new List<string>();
        // start marks where the current message begins; depth counts open braces that are outside
        // strings.
        int start = 0, depth = 0;
        bool inString = false, escaped = false;
        // previous holds the last non-whitespace character, which decides whether a '{' nests or
        // starts a new message.
        char previous = ' ';
        for (int i = 0; i < pending.Length; i++)
        {
            char c = pending[i];
            if (inString)
            {
                if (escaped) escaped = false;
                else if (c == '\\') escaped = true;
                else if (c == '"') inString = false;
            }
            else if (c == '"' && depth > 0) inString = true;
            else if (c == '{')
            {
                // Inside an object a new one can only follow ':', ',' or '['.
                if (depth == 0 || ":,[".IndexOf(previous) < 0)
                {
                    string before = pending.Substring(start, i - start);
                    if (!string.IsNullOrWhiteSpace(before)) messages.Add(before);
                    start = i;
                    depth = 0;
                }
                depth++;
            }
            else if (c == '}' && depth > 0 && --depth == 0)
            {
                messages.Add(pending.Substring(start, i + 1 - start));
                start = i + 1;
            }
            if (!char.IsWhiteSpace(c)) previous = c;
        }
        // For `{"a":1}{"b"` the first object is taken, and `{"b"` remains in pending with depth 1,
        // waiting for more bytes.
        pending = pending.Substring(start);
        // A leftover at depth 0 is text outside any object; it is taken so that its parse error is
        // logged, and pending is emptied.
        if (depth == 0 && !string.IsNullOrWhiteSpace(pending))
        {
            messages.Add(pending);
            pending = "";
        }
        return messages;
    }
    
    public void ResetShotResult() {
        this.isResultSent = false;
    }

    public void SendShotResult(GolfPhysics ball, ShotData shot, string playerId, Club club)
    {
        BallData data = ball.ballData;
        Debug.Log($"SendShotResult: {data.carry}");
        ShotResultData resultData = new ShotResultData();
        resultData.type = "result";
        resultData.data = data;
        resultData.shot = shot;

        resultData.playerId = playerId;
        resultData.club = club;
        resultData.startPosition = ball.positionStarted;
        resultData.landPosition = ball.positionLanded;
        resultData.endPosition = ball.positionEnded;

        // ToArray takes the ball's samples as they stand at the time of the call.
        resultData.ballTrail = ball.trailPositions.ToArray();
        resultData.heightSamples = ball.heightSamples.ToArray();
        resultData.distanceSamples = ball.distanceSamples.ToArray();
        resultData.lateralSamples = ball.lateralSamples.ToArray();
        this.isResultSent = true;
        string json = JsonUtility.ToJson(resultData);
        
        Debug.Log("Send result: " + json);

        lock (outgoingMessageQueue)
        {
            outgoingMessageQueue.Enqueue(json);
        }
    }

    public void SendSettings()
    {
        Debug.Log("SendSettings");
        // Only the type field is filled before serialising.
        SettingsMessage message = new SettingsMessage();
        message.type = "settings";
        string json = JsonUtility.ToJson(message);
        
        Debug.Log("Send result: " + json);

        lock (outgoingMessageQueue)
        {
            outgoingMessageQueue.Enqueue(json);
        }
    }

}
