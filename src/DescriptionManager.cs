/*
 * Loads unit stats and item definitions from JSON text assets under Resources, indexes them by id,
 * and computes per-stat ranges over non-NPC units. The constructor does all the loading, so get,
 * getItem and minMax are ready as soon as it returns. Description derives combat summaries (DPM,
 * SPEED) and links a unit to a Play Games achievement named in unlock_by, which is read only while
 * the player is signed in. RefreshUnlock walks every unit to update its lock state.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Reflection;

using GooglePlayGames.BasicApi;
using GooglePlayGames;
using Newtonsoft.Json;

[Serializable]
public class Description {
    public int id;
    public string name;
    public int tier;

    public string type;

    public string parent_id;
    public string prefab_name;
    public float HP;
    public float sight;
    public float range;

    
    public float max_speed;
    public float rotation_speed;
    public float turret_speed;

    public float reload_speed;
    public float accuracy;
    public float defense;

    public float damage_min;
    public float damage_max;
    public float splash;
    public int damage_count;

    public string description;

    public int clip_size;
    public float clip_reload;

    public string muzzle_effect;
    public string bullet_prefab;
    public float bullet_speed;

    public string country;

    public string unlock_by;

    public string on_upgrade;
    public string on_kill;

    private bool _isLocked;


    /// <summary>
    /// Ids of 1000 and above mark NPC units, which the constructor leaves out of minMax.
    /// </summary>
    public bool isNPC
    {
        get {
            return (id >= 1000);
        }
    }

    /// <summary>
    /// Average hit times hits per shot times firing cycles per minute, where one cycle is the
    /// reload plus the time to fire the rest of the clip; e.g. damage 10 to 20, count 1, reload 3,
    /// clip 1 gives 15*1*(60/3)=300.
    /// </summary>
    public float DPM {
		get {
            return 0.5f*(damage_min+damage_max)*damage_count* (60.0f/(reload_speed + (clip_size-1)*clip_reload));
		}
	}

    public float SPEED {
        get
        {
            return max_speed + rotation_speed;
        }
    }

    /// <summary>
    /// Looks for a public field of GPGSIds with this name and uses that field's value as the
    /// achievement id; returns null when not signed in or when no field matches.
    /// </summary>
    public static Achievement GetAchievementByName(string name)
    {
        if (!PlayGamesPlatform.Instance.IsAuthenticated())
        {
            return null;
        }

        var field = typeof(GPGSIds).GetFields()
            .Where(p => p.Name == name)
            .FirstOrDefault();

        if (field == null)
        {
            return null;
        }

        var aid = field.GetValue(null).ToString();
        return PlayGamesPlatform.Instance.GetAchievement(aid);
    }


    private Achievement GetAchievement()
    {
        return GetAchievementByName(this.unlock_by);
    }

    public bool isLocked
    {
        get {
            return _isLocked;
        }
    }

    /// <summary>
    /// Always clears the lock flag, whatever unlock_by holds.
    /// </summary>
    public void UpdateIsLocked()
    {
        _isLocked = false;
    }

    public string GetLockDescriotion(){

        
        // An empty unlock_by or an unknown achievement yields an empty string, never null.
        if ( unlock_by == null || unlock_by == string.Empty ) return string.Empty;

        Achievement achievement = GetAchievement();

        if (achievement == null) return string.Empty;

        return achievement.Name + "\n" + achievement.Description;
        
    }
}

[Serializable]
public class ItemDescription
{
    public int id;
    public string name;
    public string prefab_name;
    public string effect;
    public string type;
    public float amount;
}

[Serializable]
public class Data
{
    public Description[] stat;
    public ItemDescription[] item;
}

public class DescriptionManager : Data {

	Dictionary<int, Description> dicData = new Dictionary<int, Description>();
    Dictionary<int, ItemDescription> dicItem = new Dictionary<int, ItemDescription>();

    public MinMax minMax;

    public struct MinMax
    {
        public float HP_min, HP_max;
        public float DPM_min, DPM_max;
        public float SPEED_min, SPEED_max;
    }

    public DescriptionManager() 
	{
          // Resources.Load gives null for a missing asset, so a missing stat or item file throws
          // when .text is read.
          TextAsset asset = Resources.Load("data/stat") as TextAsset;
        this.stat = JsonConvert.DeserializeObject<Data>(asset.text).stat;


		// Duplicate ids keep the last entry in the file.
		foreach (Description desc in stat)
			dicData [desc.id] = desc;

        TextAsset itemAsset = Resources.Load("data/item") as TextAsset;
        this.item = JsonConvert.DeserializeObject<Data>(itemAsset.text).item;

        foreach (ItemDescription itemDesc in item)
            dicItem[itemDesc.id] = itemDesc;

        var players = stat.Where(x => !x.isNPC);

        // MinMax is a struct, so it is boxed once and every SetValue writes into that box; setting
        // fields on minMax through reflection would only change a throwaway copy.
        var temp = (object)minMax;
        var all = typeof(MinMax).GetFields();
        foreach (var info in all)
        {
            // Each field name splits at its last underscore, so HP_min gives stat HP and bound
            // min; names with no matching Description field or property are skipped.
            int p = info.Name.LastIndexOf("_");
            string type = info.Name.Substring(0, p);
            string bound = info.Name.Substring(p + 1);

            if (typeof(Description).GetProperty(type) == null &&
                typeof(Description).GetField(type) == null) continue;

            
            object value = null;
            
            // Min and Max throw when stat has no player units.
            if (bound == "min")
                value = players.Min(x => GetValue(x, type));
            else if (bound == "max")
                value = players.Max(x => GetValue(x, type));

            
            info.SetValue(temp, (float)value);
            
        }
        this.minMax = (MinMax)temp;
    }

    /// <summary>
    /// Properties are checked before fields, so DPM and SPEED resolve to their computed getters;
    /// the cast expects the member to hold a float.
    /// </summary>
    static float GetValue(Description desc, string name)
    {
        var myType = typeof(Description);
        if (myType.GetProperty(name) != null)
        {
            return (float)myType.GetProperty(name).GetValue(desc, null);
        }
        return (float)myType.GetField(name).GetValue(desc);
    }


    /// <summary>
    /// Returns null for an unknown id.
    /// </summary>
    public Description get (int id) {
		if (dicData.ContainsKey (id))
			return dicData [id];

		return null;
	}

    /// <summary>
    /// Unlike get, an unknown id throws KeyNotFoundException.
    /// </summary>
    public ItemDescription getItem (int id)
    {
        return dicItem[id];
    }

    public void RefreshUnlock()
    {
        foreach (Description x in this.stat) x.UpdateIsLocked();
    }

}
