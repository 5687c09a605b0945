/*
 * Holds fixed layer indices and a device id that stays the same across reads.
 */
using UnityEngine;
using System;

public class KConstants
{
    public static int EditorLayer { get { return 9; } }
    public static int SceneUILayer { get { return 8; } }
    public static int SceneBGLayer { get { return 13; } }
    public static int SceneDefaultLayer { get { return 0; } }

    public static string DeviceId
    {
        get
        {
            String DeviceId = PlayerPrefs.GetString("DeviceID");
            // An absent or empty stored id is replaced by a new GUID, saved under "DeviceID" so
            // later reads return the same value.
            if (null == DeviceId || DeviceId.Equals(String.Empty))
            {
                DeviceId = System.Guid.NewGuid().ToString();
                PlayerPrefs.SetString("DeviceID", DeviceId);
            }
            return DeviceId;
        }
    }
}
