/*
 * Keeps a whitelist of player-data keys in ObscuredPrefs and syncs them with a Cognito dataset
 * through JalsaVia.Instance. SynchronizeAsync serializes the stored values of those keys, the
 * identity id and a sync count into JSON. UpdateRecords takes a JSON reply, writes back only
 * whitelisted records, and stores the returned sync count and identity id. Sync counts and
 * identity ids each have two slots, guest and Facebook, and every read or write picks the slot by
 * FB.IsLoggedIn at the moment of the call.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using GooglePlayGames;
using Facebook.Unity;
using Amazon.CognitoSync.SyncManager;
using ICSharpCode.SharpZipLib.Zip;
using Facebook.MiniJSON;
using CodeStage.AntiCheat.ObscuredTypes;

public class Dataset
{
    /// <summary>
    /// Pref keys for the two sync-count slots; they live in the same ObscuredPrefs store as the
    /// records, so WipeData clears them too.
    /// </summary>
    const string prefsGuestDatasetSyncCount = "prefsGuestDatasetSyncCount";
    const string prefsFBDatasetSyncCount = "prefsFBDatasetSyncCount";

    const string prefsGuestIdentity = "prefsGuestIdentity";
    const string prefsFBIdentity = "prefsFBIdentity";

    private long GuestSyncCount;
    private long FBSyncCount;

    /// <summary>
    /// Whitelist of record keys; only these are uploaded by ActiveRecords and accepted by
    /// UpdateRecords.
    /// </summary>
    private List<string> Keys = new List<string>();

    /// <summary>
    /// A missing count pref makes Get return null, and Convert.ToInt64 of a null string is 0, so a
    /// fresh install starts both counts at 0.
    /// </summary>
    public Dataset(List<string> keys)
    {
        Keys = keys;
        GuestSyncCount = Convert.ToInt64(this.Get(prefsGuestDatasetSyncCount));
        FBSyncCount = Convert.ToInt64(this.Get(prefsFBDatasetSyncCount));
    }

    /// <summary>
    /// Sets both slots to the same count and persists each as a decimal string, e.g. 7 is stored as
    /// "7".
    /// </summary>
    public void SyncCountSetting(long syncCount)
    {
        FBSyncCount = syncCount;
        Put(prefsFBDatasetSyncCount, FBSyncCount + "");

        GuestSyncCount = syncCount;
        Put(prefsGuestDatasetSyncCount, GuestSyncCount + "");

        SelvezaLogger.Log("SyncCountSetting:: syncCount = " + syncCount);
    }

    /// <summary>
    /// Deletes every ObscuredPrefs entry, not only the whitelisted keys: identity ids, sync counts
    /// and the sound settings SoundEffect keeps there are removed as well.
    /// </summary>
    public void WipeData()
    {
        ObscuredPrefs.DeleteAll();
    }

    public void Put(string key, string value)
    {
        ObscuredPrefs.SetString(key, value);
    }

    /// <summary>
    /// Returns null rather than an empty string when the key was never stored.
    /// </summary>
    public string Get(string key)
    {
        if (ObscuredPrefs.HasKey (key))
        {
            return ObscuredPrefs.GetString(key);
        }
        else
        {
			return null;
        }
    }

    /// <summary>
    /// The request carries an empty IdentityId when none is stored yet, and a Token only while
    /// logged in to Facebook.
    /// </summary>
    public void SynchronizeAsync()
    {
        Dictionary<string, object> params1 = new Dictionary<string, object>();
        params1.Add("IdentityId", GetIdentityId());
        params1.Add ("IdentityPoolId", CognitoManager.IdentityPoolId);

        if(Facebook.Unity.FB.IsLoggedIn) {
            params1.Add("Token", AccessToken.CurrentAccessToken.TokenString);
        }

        Dictionary<string, object> dataset = new Dictionary<string, object>();

        // The count sent is the one for the current login slot, so guest and Facebook sessions
        // keep separate sync histories.
        if(Facebook.Unity.FB.IsLoggedIn)
            dataset.Add("DatasetSyncCount", FBSyncCount);
        else
            dataset.Add("DatasetSyncCount", GuestSyncCount);

        dataset.Add("Name", "UserInfo");
        dataset.Add("RecordPatches", ActiveRecords());

        params1.Add("Dataset", dataset);

        JalsaVia.Instance.WaitCognitoSync(Json.Serialize(params1));
    }

    /// <summary>
    /// Keys without a stored value are left out, so the patch holds only saved keys; a key listed
    /// twice in Keys with a stored value would make Dictionary.Add throw.
    /// </summary>
    public Dictionary<string, string> ActiveRecords()
    {
		Dictionary<string, string> activeRecords = new Dictionary<string, string>();

        for (int i = 0; i < Keys.Count; i++)
        {
            if(ObscuredPrefs.HasKey (Keys[i]))
            {
				activeRecords.Add(Keys[i], ObscuredPrefs.GetString(Keys[i]));
            }
        }
        return activeRecords;
    }

    /// <summary>
    /// Example: with Keys ["a"], the reply
    /// {"Records":[{"Key":"a","Value":"1"},{"Key":"z","Value":"2"}],"DatasetSyncCount":5} stores a
    /// = "1", ignores z, and saves 5 into the slot chosen by the current login state.
    /// </summary>
    public void UpdateRecords(string data)
    {
        var dict = Json.Deserialize(data) as Dictionary<string, object>;
        object records;
        if (dict.TryGetValue("Records", out records))
        {
			var items = (List<object>)records;

            for (var i = 0; i < items.Count; i++)
            {
				var item = items[i] as Dictionary<string, object>;

                // Records whose key is not whitelisted are skipped.
                var key = (string)item["Key"];
                if (Keys.Contains(key))
                {
					Put(key, (string)item["Value"]);
                }
            }
        }

        object datasetSyncCount;
        if (dict.TryGetValue("DatasetSyncCount", out datasetSyncCount))
        {
            if(Facebook.Unity.FB.IsLoggedIn)
            {
                FBSyncCount = Convert.ToInt32(datasetSyncCount);
                Put(prefsFBDatasetSyncCount, FBSyncCount + "");
            }
            else
            {
                GuestSyncCount = Convert.ToInt32(datasetSyncCount);
                Put(prefsGuestDatasetSyncCount, GuestSyncCount + "");
            }
        }

        // A returned IdentityId is saved to the slot of the current login state, and
        // SynchronizeAsync sends it on the next call.
        object identityId;
        if (dict.TryGetValue("IdentityId", out identityId))
        {
            SetIdentityId((string)identityId);
        }
    }

    /// <summary>
    /// Turns a missing or empty stored id into string.Empty, so callers never receive null.
    /// </summary>
    public string GetIdentityId()
    {
        string idId = null;
        if (Facebook.Unity.FB.IsLoggedIn)
        {
            idId = Get(prefsFBIdentity);
        }
        else
        {
            idId = Get(prefsGuestIdentity);
        }

        if (string.IsNullOrEmpty(idId))
        {
            return string.Empty;
        }
        else
        {
            return idId;
        }
    }

    /// <summary>
    /// The slot depends on login state at call time, so calling this just before or just after a
    /// Facebook login or logout writes a different slot.
    /// </summary>
    public void SetIdentityId(string identityId)
    {
        if (Facebook.Unity.FB.IsLoggedIn)
        {
            Put(prefsFBIdentity, identityId);
        }
        else
        {
            Put(prefsGuestIdentity, identityId);
        }
    }
}
