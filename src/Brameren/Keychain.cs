/*
 * Reads and writes string values through the Android activity's getBackupValue and setBackupValue
 * methods. Each key is first mapped through BuildVersion.GetStreamUniqueKey, so callers pass plain
 * key names.
 */
using UnityEngine;

namespace Brameren
{
    public class Keychain
    {
        /* Protected manipulation of app generated data
         */

        //
        // Android version of accessors
        //
        static private string gu3GetValueFromKeychain(string key, string def)
        {
            // Needs DeviceHelper.activity to be available. def is passed to the native call
            // together with the key.
            return DeviceHelper.activity.Call<string>("getBackupValue", key, def);
        }
        static private void gu3SetValueToKeychain(string key, string val)
        {
            DeviceHelper.activity.Call("setBackupValue", key, val);
        }
        static private void gu3DeleteValueFromKeychain(string key)
        {
            Debug.LogError("not implemented");
        }

        /// <summary>
        /// def defaults to the empty string.
        /// </summary>
        public static string Get(string key, string def = "")
        {
            key = global::BuildVersion.GetStreamUniqueKey(key);
            return gu3GetValueFromKeychain(key, def);
        }
        public static void Set(string key, string val)
        {
            key = global::BuildVersion.GetStreamUniqueKey(key);
            gu3SetValueToKeychain(key, val);
        }
        public static void Delete(string key)
        {
            key = global::BuildVersion.GetStreamUniqueKey(key);
            gu3DeleteValueFromKeychain(key);
        }
    }
}
