/*
 * Checks the plugin side: a loopback UDP socket stands in for the Conductor's listener, each test
 * aims the Sender at it, builds PresetInstance objects, calls Sender.Instance.Update and decodes
 * what arrives with Receiver.Decode. On Dispose the base class destroys every GameObject and then
 * the socket.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using ConductorConnect;
using ConductorReceiver;
using UnityEngine;
using Xunit;
using Assert = Xunit.Assert;
using Object = UnityEngine.Object;

// The tests share the Sender singleton and the stand-in's objects
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A socket that listens as the Conductor does; each test leaves no objects behind
public abstract class ConductorTest : IDisposable
{
    /// <summary>
    /// Port 0 lets the system pick a free port; Port reads the chosen one back.
    /// </summary>
    protected readonly UdpClient conductor = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));

    protected ConductorTest()
    {
        // With this timeout, UdpClient.Receive throws a SocketException after 3000 ms of silence,
        // so a test fails instead of blocking.
        conductor.Client.ReceiveTimeout = 3000;
    }

    protected int Port
    {
        get { return ((IPEndPoint)conductor.Client.LocalEndPoint).Port; }
    }

    public void Dispose()
    {
        foreach (GameObject gameObject in Object.FindObjectsOfType<GameObject>())
        {
            Object.Destroy(gameObject);
        }
        conductor.Dispose();
    }
}

public class PluginTests : ConductorTest
{
    /// <summary>
    /// Each test makes a new socket on a new port, so the shared Sender is aimed again here before
    /// every test.
    /// </summary>
    public PluginTests()
    {
        Sender.setRemoteIPAdress("127.0.0.1");
        Sender.setRemotePort(Port);
    }

    private static PresetInstance CreateInstance(int id, params string[] names)
    {
        PresetInstance instance = new GameObject("Preset " + id).AddComponent<PresetInstance>();
        instance.Init("test", new Preset("test", names.Select(name => new Channel(name)).ToList()).channelNamesAsArray(), id);
        return instance;
    }

    // The next message to that address within three seconds, as the Conductor stand-in prints it, and its size
    private string Receive(string address, out int size)
    {
        // Datagrams to other addresses are read and dropped, and size ends as the length of the
        // matching one. The stopwatch is only checked between datagrams, so a silent socket ends
        // in the socket's timeout exception, not TimeoutException.
        IPEndPoint from = null;
        Stopwatch watch = Stopwatch.StartNew();
        while (watch.ElapsedMilliseconds < 3000)
        {
            byte[] datagram = conductor.Receive(ref from);
            size = datagram.Length;
            string line = Receiver.Decode(datagram);
            if (line.StartsWith(address + " "))
            {
                return line;
            }
        }
        throw new TimeoutException("No message to " + address);
    }

    [Fact]
    public void Streaming_SendsValuesInOrderWithNaNAsZero_AndInfoWithCountAndNames()
    {
        PresetInstance instance = CreateInstance(3, "first", "second", "third");
        instance.dict["first"] = 1.5;
        instance.dict["second"] = double.NaN;
        instance.dict["third"] = -100;
        Sender.Instance.Update();

        // Receive drops other addresses, so the next call finds the info message only if it comes
        // after the data message; NaN is expected as 0.
        Assert.Equal("/devices/0/data 1.5 0 -100", Receive("/devices/0/data", out _));
        Assert.Equal("/devices/0/info 003/003 first second third", Receive("/devices/0/info", out _));
    }

    [Fact]
    public void Streaming_SplitsInfoIntoMessagesUnder1400Bytes()
    {
        // Each name is 39 characters, 40 bytes once padded, so the names alone take 4000 bytes and
        // cannot fit in one message under 1400.
        string[] names = Enumerable.Range(0, 100).Select(i => "a_rather_long_parameter_name_number_" + i.ToString("000")).ToArray();
        CreateInstance(0, names);
        Sender.Instance.Update();

        List<string> counts = new List<string>();
        int namesReceived = 0;
        do
        {
            // A line reads address, count, then names, so it carries words.Length - 2 names; the
            // loop ends at the message whose count is 100/100.
            string[] words = Receive("/devices/0/info", out int size).Split(' ');
            Assert.True(size < 1400, size + " bytes");
            counts.Add(words[1]);
            namesReceived += words.Length - 2;
        }
        while (counts.Last() != "100/100");

        Assert.True(counts.Count > 1);
        Assert.Equal(names.Length, namesReceived);
    }

    [Fact]
    public void OscMessage_EncodesOsc10_SendsThroughItsClient_AndEstimatesInfoSize()
    {
        OscMessage message = new OscMessage(null, "/a", conductor);
        message.Append(1);
        message.Append(0.5);
        message.Append("hi");
        // 28 bytes: /a padded to 4; ,ids, already 4 characters, padded to 8 because padding always
        // adds at least one NUL; int 1 big-endian in 4; 0.5 as the big-endian double
        // 0x3FE0000000000000 in 8; hi padded to 4.
        byte[] expected = { (byte)'/', (byte)'a', 0, 0, (byte)',', (byte)'i', (byte)'d', (byte)'s', 0, 0, 0, 0, 0, 0, 0, 1, 0x3F, 0xE0, 0, 0, 0, 0, 0, 0, (byte)'h', (byte)'i', 0, 0 };
        Assert.Equal(expected, message.ToByteArray());

        message.Send((IPEndPoint)conductor.Client.LocalEndPoint);
        Assert.Equal("/a 1 0.5 hi", Receive("/a", out int size));
        Assert.Equal(expected.Length, size);

        // 16 bytes for the 15-character address, 4 for ,ss, 8 for 000/000 and 4 for ab make 32.
        Assert.Equal(32, OscMessage.GetEstimatedPacketSize("/devices/1/info", new[] { "ab" }));
        Assert.Throws<ArgumentException>(() => new OscMessage(null, "devices", null));
    }

    [Fact]
    public void SenderSettings_RefuseTooFastRateAndBadAddress()
    {
        Assert.False(Sender.setUpdateRate(10));
        Assert.Equal(15, Sender.getUpdateRate());

        // Last: it leaves the sender stopped, pointed at the default target
        Assert.False(Sender.setRemoteIPAdress("not an address"));
        Assert.Equal(IPAddress.Parse("236.10.10.10"), Sender.getRemoteIPAdress());
        Assert.Equal(47474, Sender.getRemotePort());
    }

    [Fact]
    public void PresetInstances_InitFindRebuildAndDestroy()
    {
        PresetInstance instance = CreateInstance(5, "x", "y");
        Assert.Equal(new[] { "x", "y" }, instance.dict.Keys);
        Assert.All(instance.dict.Values, value => Assert.Equal(0, value));
        Assert.Equal("Dictionary<string, double> presetInstance = ConductorConnect.Sender.getPresetInstance(5);\n"
            + "presetInstance[\"x\"] = yourValue;\npresetInstance[\"y\"] = yourValue;\n"
            + "ConductorConnect.Sender.Instance.Update();", instance.snippet);

        // Without values, they are rebuilt from the channels saved at Init
        instance.dict["x"] = 7;
        // With dict set to null, getPresetInstance rebuilds it, and the 7 written before is gone.
        instance.dict = null;
        Assert.Equal(0, Sender.getPresetInstance(5)["x"]);
        Assert.Null(Sender.getPresetInstance(99));
        Assert.Equal(0, Sender.getPresetInstanceAndroidID(99));

        CreateInstance(6, "z");
        Sender.Instance.Update();
        // After Update the count holds both instances, 5 and 6.
        Assert.Equal(2, Sender.Instance.GetTotalInstanceCount());
        Object.Destroy(instance.gameObject);
        Assert.Equal(1, Sender.Instance.GetTotalInstanceCount());

        // One made since the sender last looked, then one destroyed: the list holds what is left
        PresetInstance added = CreateInstance(7, "w");
        Object.Destroy(added.gameObject);
        Assert.Equal(1, Sender.Instance.GetTotalInstanceCount());
    }
}
