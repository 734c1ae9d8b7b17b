/*
 * A component that keeps a preset's named channel values in a string-to-double map and builds a
 * text snippet showing how to fetch that preset by id and assign each channel. Init fills the map
 * and snippet and mirrors the map into the serialized Channels list. Start and OnValidate rebuild
 * the map from Channels if it is null, then regenerate the snippet. On destruction it flags itself
 * and notifies Sender.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using UnityEngine;

namespace ConductorConnect
{
    [ExecuteInEditMode]
    public class PresetInstance : MonoBehaviour
    {
        [TextArea(2, 40)]
        public string snippet = string.Empty;

        [SerializeField]
        public string presetName;
        [SerializeField]
        public int id;

        [SerializeField]
        public int androidId;
        [SerializeField]
        public volatile Dictionary<string, double> dict;

        [SerializeField]
        public bool destroyed;

        [SerializeField]
        private List<Channel> Channels;

        /// <summary>
        /// Every name starts at 0 and gets one assignment line in the snippet; a duplicate name
        /// makes Dictionary.Add throw partway, leaving the snippet partly built.
        /// </summary>
        public void Init(string presetName, string[] nameArr, int id) 
        {
            snippet = "Dictionary<string, double> presetInstance = ConductorConnect.Sender.getPresetInstance(" + id + ");\n";

            this.presetName = presetName;
            this.id = id;
            dict = new Dictionary<string, double>();
            foreach (string name in nameArr) 
            {
                dict.Add(name, 0);
                snippet += "presetInstance[\"" + name + "\"] = yourValue;\n";
            }

            snippet += "ConductorConnect.Sender.Instance.Update();";

            // Copies the map into Channels so setDict can later rebuild the map from them.
            updateLists();
        }

        private void updateLists() 
        {
            Channels = new List<Channel>();
            foreach (KeyValuePair<string, double> pair in dict) 
            {
                Channels.Add(new Channel(pair.Key, pair.Value));
            }
        }

        /// <summary>
        /// Rebuilds only when dict is null and Channels exists, so an existing map is never
        /// overwritten.
        /// </summary>
        public void setDict() 
        {
            if (Channels != null && dict == null) 
            {
                dict = new Dictionary<string, double>();

                foreach (Channel ch in Channels) 
                {
                    dict.Add(ch.name, ch.val);
                }
            }
        }

        public void updateSnippet() 
        {
            // With no map, the previous snippet text is kept.
            if (dict != null)
            {
                snippet = "Dictionary<string, double> presetInstance = ConductorConnect.Sender.getPresetInstance(" + id + ");\n";

                foreach (KeyValuePair<string, double> kvp in dict) 
                {
                    snippet += "presetInstance[\"" + kvp.Key + "\"] = yourValue;\n";
                }
            }
        }

        public void Start() 
        {
            setDict();
            updateSnippet();
        }

        public void setAndroidID()
        {
            // Joins the device id's hash divided by 1000 with the instance count as digits, e.g.
            // 123456789 and 3 give "123456" + "3", which parses to 1234563.
            androidId = Convert.ToInt32(string.Format("{0}{1}", SystemInfo.deviceUniqueIdentifier.GetHashCode() / 1000, Sender.Instance.GetTotalInstanceCount()));
        }

        public int getAndroidID()
        {
            return androidId;
        }

        public void OnValidate() 
        {
            setDict();
            updateSnippet();
        }

        void Update() 
        {
        }

        void OnDestroy() 
        {
            // Without a Sender instance, destroyed stays false and no notification is sent.
            if(Sender.Instance != null) 
            {
                destroyed = true;
                Sender.Instance.UpdateDestroyedPresetInstance();
            }
        }
    }
}
