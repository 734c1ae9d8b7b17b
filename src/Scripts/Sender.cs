/*
 * Streams the values of every PresetInstance in the scene as OSC messages over UDP to a multicast
 * endpoint, driven by a repeating System.Timers timer. Instance finds or creates a single Sender
 * asset; Start opens the UdpClient that OscPacket shares and rebuilds the timer, and Update
 * refreshes the cached instance array and starts or stops the timer to match isRunning. Each tick
 * sends one data message per instance, plus info messages listing parameter names, split to fit
 * PacketMaxSize, when InfoPacketInterval has passed. The static setters change the endpoints or
 * the rate, probe the new endpoint with a test datagram, and restart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Timers;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace ConductorConnect
{
    public class Sender : ScriptableObject
    {

        /// <summary>
        /// Timer interval in milliseconds, shared by every Sender because it is static;
        /// setUpdateRate keeps it at 15 or higher.
        /// </summary>
        private static int updateRate = 15;
        /// <summary>
        /// Read by the timer callback on a thread-pool thread, so it is volatile to make
        /// reassignments from Update or UpdateDestroyedPresetInstance visible there. It stays null
        /// until Update first runs.
        /// </summary>
        private volatile PresetInstance[] instances;
        /// <summary>
        /// Not started until the first tick, so the first tick after Start sends info messages
        /// straight away.
        /// </summary>
        private readonly Stopwatch infoPacketStopwatch = new Stopwatch();
        /// <summary>
        /// Static, so all Senders share one timer; Start disposes the previous timer before
        /// replacing it.
        /// </summary>
        private static System.Timers.Timer timer;

        private const string dataPath = "/devices/id/data";
        private const string infoPath = "/devices/id/info";
        private const int InfoPacketInterval = 1000;
        private const double ParameterLimit = 100;

        private const string MulticastAddress = "236.10.10.10";
        private const int RemotePort = 47474;
        /// <summary>
        /// Info names are split so that each message's estimated size stays below this many bytes.
        /// </summary>
        private const int PacketMaxSize = 1400;

        /// <summary>
        /// Port 0 lets the operating system pick a free local port. Both endpoints are static, and
        /// the setters change them in place.
        /// </summary>
        private static IPEndPoint LocalEndPoint = new IPEndPoint(IPAddress.Parse("0.0.0.0"), 0);
        private static IPEndPoint RemoteEndPoint = new IPEndPoint(IPAddress.Parse(MulticastAddress), RemotePort);

        public int dataPacketsSent, infoPacketsSent;
        public bool isRunning = true;

        #region Static

        private static Sender _instance;
        /// <summary>
        /// Reuses any loaded Sender, including ones not placed in a scene, before creating one.
        /// Only a newly created Sender is started here; a found one keeps its current state.
        /// </summary>
        public static Sender Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = Resources.FindObjectsOfTypeAll<Sender>().FirstOrDefault();
                    if (_instance == null)
                    {
                        _instance = CreateInstance<Sender>();

                        _instance.Start();
                    }
                }
                return _instance;
            }

        }

        #endregion

        /// <summary>
        /// Start is called again by the setters to apply changes: it opens a fresh client on
        /// LocalEndPoint and builds a timer at the current updateRate. A new timer starts disabled,
        /// so the final Update call is what enables it.
        /// </summary>
        public void Start()
        {
            isRunning = true;

            OscPacket.UdpClient = new UdpClient(LocalEndPoint);
            if (timer != null)
            {
                timer.Stop();
                timer.Elapsed -= Timer_Elapsed;
                timer.Dispose();
            }
            timer = new System.Timers.Timer(updateRate);
            timer.Elapsed += Timer_Elapsed;

            Update();
        }

        /// <summary>
        /// Update stops the timer and clears the counters; then every loaded Sender except the
        /// first one found is destroyed.
        /// </summary>
        public void Stop()
        {
            isRunning = false;

            Update();

            destroyDuplicateSenderInstances();
        }

        /// <summary>
        /// Requires Start to have run, otherwise timer is null. The counters are reset only on the
        /// switch from running to stopped, not on every call made while stopped.
        /// </summary>
        public void Update()
        {
            instances = FindObjectsOfType(typeof(PresetInstance)) as PresetInstance[];

            if (isRunning && !timer.Enabled)
            {
                timer.Start();
            }
            else if (!isRunning && timer.Enabled)
            {
                timer.Stop();
                dataPacketsSent = 0;
                infoPacketsSent = 0;
            }
        }

        /// <summary>
        /// Keeps the first Sender that FindObjectsOfTypeAll returns and destroys the rest
        /// immediately.
        /// </summary>
        void destroyDuplicateSenderInstances() 
        {
            Sender[] senderInstances = Resources.FindObjectsOfTypeAll<Sender>();
            for (int i = 1; i < senderInstances.Length; i++)
            {
                DestroyImmediate(senderInstances[i]);
            }
        }

        public void destroyAllSenderInstances() 
        {
            Sender[] senderInstances = Resources.FindObjectsOfTypeAll<Sender>();
            for (int i = 0; i < senderInstances.Length; i++)
            {
                DestroyImmediate(senderInstances[i]);
            }
        }

        /// <summary>
        /// Does nothing until Update has filled the cache. It re-queries the scene and counts
        /// survivors first to size the array exactly; for example, 3 found with one flagged
        /// destroyed gives an array of 2 in the original order.
        /// </summary>
        public void UpdateDestroyedPresetInstance() 
        {
            if (instances != null) 
            {
                instances = FindObjectsOfType(typeof(PresetInstance)) as PresetInstance[];

                PresetInstance[] newList = new PresetInstance[instances.Count(instance => !instance.destroyed)];

                int index = 0;

                for (var i = 0; i < instances.Length; i++)
                {
                    if (!instances[i].destroyed)
                    {
                        newList[index] = instances[i];
                        index++;
                    }
                }

                instances = newList;
            }
        }

        /// <summary>
        /// Runs a fresh scene query, and the first instance with a matching id wins. setDict
        /// refreshes its dictionary before it is returned; if nothing matches, it logs an error and
        /// returns null.
        /// </summary>
        public static Dictionary<string, double> getPresetInstance(int id) 
        {
            PresetInstance[] presetInstances = FindObjectsOfType(typeof(PresetInstance)) as PresetInstance[];

            foreach (PresetInstance presetInstance in presetInstances) 
            {
                if (id == presetInstance.id) 
                {
                    presetInstance.setDict();
                    return presetInstance.dict;
                }
            }

            Debug.LogError("Could not find preset with ID: " + id + "! Returning null.");
            return null;
        }

        /// <summary>
        /// Same lookup as getPresetInstance, but returns getAndroidID; if no instance matches, it
        /// returns 0.
        /// </summary>
        public static int getPresetInstanceAndroidID(int id)
        {
            PresetInstance[] presetInstances = FindObjectsOfType(typeof(PresetInstance)) as PresetInstance[];

            foreach (PresetInstance presetInstance in presetInstances)
            {
                if (id == presetInstance.id)
                {
                    presetInstance.setDict();
                    return presetInstance.getAndroidID();
                }
            }

            Debug.LogError("Could not find preset with ID: " + id + "! Returning null.");
            return 0;
        }

        public static void setAndroidIDs()
        {
            PresetInstance[] presetInstances = FindObjectsOfType(typeof(PresetInstance)) as PresetInstance[];

            foreach (PresetInstance presetInstance in presetInstances)
                presetInstance.setAndroidID();
        }

        /// <summary>
        /// Runs on a timer thread every updateRate milliseconds. The stopwatch restarts after the
        /// info messages are sent, so the 1000 ms interval is measured from the end of the last
        /// burst.
        /// </summary>
        void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            SendDataPackets();
            if (!infoPacketStopwatch.IsRunning || infoPacketStopwatch.ElapsedMilliseconds >= InfoPacketInterval)
            {
                SendInfoPackets();
                infoPacketStopwatch.Restart();
            }
        }

        /// <summary>
        /// One message per instance at /devices/{androidId}/data, with values appended in
        /// dictionary enumeration order. NaN is sent as 0 so the receiver always gets a number in
        /// each slot.
        /// </summary>
        void SendDataPackets()
        {
            foreach (PresetInstance instance in instances)
            {
                OscPacket packet = GetEmptyPacket(GetDataPath(instance.androidId));
                foreach (KeyValuePair<string, double> pair in instance.dict)
                {
                    if (double.IsNaN(pair.Value)) 
                    {
                        packet.Append(0);
                    }
                    else
                    {
                        packet.Append(pair.Value);
                    }
                }
                packet.Send(RemoteEndPoint);
                dataPacketsSent++;
            }
        }

        /// <summary>
        /// Keys are copied in the dictionary's enumeration order, the same order SendDataPackets
        /// uses for values, so names and value positions correspond. Each info packet sent is
        /// counted.
        /// </summary>
        void SendInfoPackets()
        {
            foreach (PresetInstance instance in instances)
            {
                string[] pNames = new string[instance.dict.Keys.Count];
                instance.dict.Keys.CopyTo(pNames, 0);

                IEnumerable<OscPacket> packets = CreateInfoPackets(instance.androidId, pNames);
                foreach (OscPacket packet in packets)
                {
                    packet.Send(RemoteEndPoint);
                    infoPacketsSent++;
                }
            }
        }

        /// <summary>
        /// Greedy packing, run lazily as SendInfoPackets enumerates. Example: names A, B, C where
        /// adding C reaches 1400 bytes; C is removed, a packet labelled "002/003" carries A and B,
        /// and a new list starts with C. The final packet, "003/003", carries C. An empty name
        /// array yields no packets.
        /// </summary>
        static IEnumerable<OscPacket> CreateInfoPackets(int deviceId, string[] parameterNames)
        {
            var nextPacketParams = new List<string>();
            int paramsTakenCareof = 0;
            // Build OSC packets that stay within the receiver's size limit while adding all parameters
            for (var i = 0; i < parameterNames.Length; i++)
            {
                string name = parameterNames[i];
                nextPacketParams.Add(name);

                int estimatedSize = OscMessage.GetEstimatedPacketSize(GetInfoPath(deviceId), nextPacketParams.ToArray());

                // When the estimated size is within lowest allowed bounds, don't increase it further
                // otherwise, return this one and progress to building the next packet
                if (estimatedSize >= PacketMaxSize)
                {
                    nextPacketParams.RemoveAt(nextPacketParams.Count - 1); // remove last parameter that caused this packet to become too large
                    // Running total of names sent so far, including this packet; it becomes the
                    // numerator of the progress label.
                    paramsTakenCareof += nextPacketParams.Count;
                    yield return GetInfoSubPacket(deviceId, paramsTakenCareof, parameterNames.Length, nextPacketParams);
                    nextPacketParams = new List<string>() { name };
                }
            }

            // The last packet's handled count equals the total because every name has now been
            // placed.
            if (nextPacketParams.Count > 0)
            {
                yield return GetInfoSubPacket(deviceId, parameterNames.Length, parameterNames.Length, nextPacketParams);
            }
        }
        /// <summary>
        /// The progress label is appended before the names, so it is always the first argument.
        /// </summary>
        private static OscPacket GetInfoSubPacket(int deviceId, int handledParametersCount, int totalParametersCount, IEnumerable<string> parameterNames)
        {
            var packet = new OscMessage(LocalEndPoint, GetInfoPath(deviceId), null);
            packet.Append(GetHandledParametersString(handledParametersCount, totalParametersCount));
            foreach (string parameterName in parameterNames)
            {
                packet.Append(parameterName);
            }
            return packet;
        }

        static OscPacket GetEmptyPacket(string path)
        {
            return new OscMessage(LocalEndPoint, path, null);
        }

        static string GetInfoPath(int id)
        {
            return string.Format("/devices/{0}/info", id);
        }

        static string GetDataPath(int id)
        {
            return string.Format("/devices/{0}/data", id);
        }

        /// <summary>
        /// Zero-pads each count to three digits, so 2 of 15 gives "002/015"; counts above 999 print
        /// in full.
        /// </summary>
        static string GetHandledParametersString(int handledCount, int totalCount)
        {
            return string.Format("{0:000}/{1:000}", handledCount, totalCount);
        }

        /// <summary>
        /// Returns 0 before Update has first filled the cache.
        /// </summary>
        public int GetTotalInstanceCount()
        {
            if (instances != null)
                return instances.Length;
            return 0;

        }

        #region Getters and setters


        public static IPAddress getRemoteIPAdress()
        {
            return RemoteEndPoint.Address;
        }

        public static int getRemotePort()
        {
            return RemoteEndPoint.Port;
        }

        public static IPAddress getLocalIPAdress()
        {
            return LocalEndPoint.Address;
        }

        public static int getLocalPort()
        {
            return LocalEndPoint.Port;
        }

        public static int getUpdateRate()
        {
            return updateRate;
        }

        /// <summary>
        /// Stops sending before changing the shared endpoint and restarts only if the probe
        /// succeeds; on false the Sender stays stopped with the new address. A parse error reaches
        /// the catch, which restores the defaults and leaves sending stopped.
        /// </summary>
        public static bool setRemoteIPAdress(string ip) 
        {
            try {
                Instance.Stop();
                RemoteEndPoint.Address = IPAddress.Parse(ip);

                if (tryConnection()) 
                {
                    Instance.Start();
                    return true;
                }

                return false;
                

            } catch (Exception e) 
            {
                Debug.Log(e.ToString());
                resetSenderParams();
                return false;
            }
        }

        /// <summary>
        /// Does not stop first, and on a failed probe returns false with the new port kept and the
        /// running state unchanged. An out-of-range port makes the IPEndPoint setter throw, which
        /// resets to defaults.
        /// </summary>
        public static bool setRemotePort(int port)
        {
            
            try {
                RemoteEndPoint.Port = port;


                if (tryConnection())
                {
                    Instance.Start();
                    return true;
                }
                return false;

            } catch (Exception e)
            {
                Debug.Log(e.ToString());
                resetSenderParams();
                return false;
            }
        }

        /// <summary>
        /// The probe binds to the new local address before the shared client is replaced; on
        /// success the Sender is restarted on it.
        /// </summary>
        public static bool setLocalIPAdress(string ip) 
        {
            try {
                LocalEndPoint.Address = IPAddress.Parse(ip);

                if (tryConnection()) 
                {
                    OscPacket.UdpClient = new UdpClient(LocalEndPoint);
                    Instance.Start();
                    return true;
                }

                return false;

            } catch (Exception e)
            {
                Debug.Log(e.ToString());
                resetSenderParams();
                return false;
            }
        }

        /// <summary>
        /// Either way the timer restarts at the resulting rate: 10 is raised to 15 and returns
        /// false, while 30 is kept and returns true.
        /// </summary>
        public static bool setUpdateRate(int u) 
        {
            if (u < 15) 
            {
                updateRate = 15;

                Instance.Start();
                return false;
            }
            
            updateRate = u;
            Instance.Start();
            return true;
        }

        /// <summary>
        /// Replaces both endpoint objects and the shared client with the defaults, but does not
        /// restart the timer.
        /// </summary>
        public static void resetSenderParams() 
        {
            LocalEndPoint = new IPEndPoint(IPAddress.Any, 0);
            RemoteEndPoint = new IPEndPoint(IPAddress.Parse(MulticastAddress), RemotePort);
            OscPacket.UdpClient = new UdpClient(LocalEndPoint);
            updateRate = 15;

        }

        /// <summary>
        /// Binds a throwaway client and sends one ASCII datagram. It returns true if neither the
        /// bind nor the send throws; UDP gives no delivery confirmation, so only local errors are
        /// detected.
        /// </summary>
        private static bool tryConnection() 
        {
            try {
                UdpClient udpClient = new UdpClient(LocalEndPoint);
                Byte[] senddata = Encoding.ASCII.GetBytes("ConductorConnector UDP Connection ");
                udpClient.Send(senddata, senddata.Length, RemoteEndPoint);
                udpClient.Close();

            } catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                return false;
            }

            return true;
        }

        #endregion
    }
}
