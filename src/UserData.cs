/*
 * Keeps the player's persistent progress: the last unit id and per-unit kill and death counts.
 * Save writes it as JSON to PlayerPrefs, and every counter change saves immediately.
 * UnitStatistics is a value type, so each update reads a copy, changes it and writes it back under
 * the same key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Newtonsoft.Json;

public class UserData {
    public int lastUnitId = 0;

    public Dictionary<int, UnitStatistics> unitStat = new Dictionary<int, UnitStatistics>();

    private int GetUnixTime(DateTime time) {
        // Whole seconds elapsed since the Unix epoch, cast to int.
        return (int)(time.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
    }

    public void SetupInitialData() {
        lastUnitId = 0;
    }

    public void Save() {
        string json = JsonConvert.SerializeObject (this);
        PlayerPrefs.SetString ("data", json);
        PlayerPrefs.Save ();
    }

    public void AddKill(int unitId) {
        UnitStatistics stat;
        // A missing unit leaves stat at default zeros, so a first kill records 1.
        unitStat.TryGetValue(unitId, out stat);
        stat.kill++;
        unitStat [unitId] = stat;
        Save ();
    }
    public void AddDeath(int unitId) {
        UnitStatistics stat;
        unitStat.TryGetValue(unitId, out stat);
        stat.death++;
        unitStat [unitId] = stat;
        Save ();
    }
    public void Reset(int unitId) {
        UnitStatistics stat;
        stat.death = 0;
        stat.kill = 0;
        // Overwrites or creates the entry with both counts at zero.
        unitStat [unitId] = stat;
        Save ();
    }
}
