/*
 * Groups the four spreading upgrades (wifi, ethernet, bluetooth and network) whose values Level
 * reads to compute the virus force.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.Models
{
    [Serializable]
    public class Propagation
    {
        public WifiAbility wifi = new WifiAbility();
        public EthernetAbility ethernet = new EthernetAbility();
        public BluetoothAbility bluetooth = new BluetoothAbility();
        public NetworkAbility network = new NetworkAbility();
        
        /// <summary>
        /// Builds entries such as "wifi: 2", one for each upgrade, joined by a semicolon and a
        /// newline; the dictionary only supplies name and level pairs.
        /// </summary>
        public string description()
        {
            var listAbility = new Dictionary<string, int>();
            listAbility.Add("wifi", wifi.currentLevel);
            listAbility.Add("ethernet", ethernet.currentLevel);
            listAbility.Add("bluetooth", bluetooth.currentLevel);
            listAbility.Add("network", network.currentLevel);
            return string.Join(";\n", listAbility.Select(x => x.Key + ": " + x.Value).ToArray());
        }
    }
}
