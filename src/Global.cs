/*
 * Holds process-wide static state: unit descriptions, saved user data and the touch handler.
 * Initialize builds them once in order, and later calls return immediately. Saved data is loaded
 * from PlayerPrefs, and when deserialization yields null, fresh data is created and saved.
 */
using UnityEngine;
using Newtonsoft.Json;

public class Global
{
    public static DescriptionManager desc = null;
    public static UserData userData = null;
    public static TouchManager touch = null;
    private static bool initialized = false;

    public static void LoadUserData()
    {
        // Reads the JSON string that UserData.Save writes under the same key.
        string data = PlayerPrefs.GetString("data");

        UserData o = JsonConvert.DeserializeObject<UserData>(data);

        if (o != null)
        {
            userData = o;
        }
        else {
            SetupInitialData();
        }
    }

    public static void SetupInitialData() {
        userData = new UserData ();
        userData.SetupInitialData ();
        userData.Save ();
    }

    public static void Initialize() {
        // The flag is set only after every step has run.
        if ( initialized ) { return; }
        desc = new DescriptionManager ();
        desc.RefreshUnlock ();
        LoadUserData ();

        touch = new TouchManager ();

        UICommon.Initialize ();

        initialized = true;
    }
}
