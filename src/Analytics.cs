/*
 * Wraps Countly event posting behind overloads. Each overload builds one CountlyEvent with Count
 * 1, the given key, an optional Sum, and a segmentation dictionary tagged with the loading level
 * title. Four of the six overloads also add the local user id. The countly flag turns all posting
 * off. Any exception while building or posting is caught and logged instead of propagating. The
 * instance property finds the component in the scene on first use and caches it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Sends events to Countly for usage statistics
/// </summary>
public class Analytics : MonoBehaviour
{
    private static Analytics _instance;
    public bool countly = true;


    public static Analytics instance
    {
        get
        {
            // Searches the scene on first use and caches the result; if no Analytics exists, it
            // returns null and searches again on the next access.
            if (_instance == null)
                _instance = FindObjectOfType(typeof(Analytics)) as Analytics;

            return _instance;
        }
    }

    public void Event(string key)
    {
        // The flag guards the whole try statement, so with countly off nothing is built or sent.
        if (countly)
            try
            {
                CountlyEvent e = new CountlyEvent();
                e.Count = 1;
                e.Key = key;
                Dictionary<string, string> segmentations = new Dictionary<string, string>();

                
                segmentations["level"] = LevelManager.instance.loadingLevelTitle;
                // The user id comes from Unity's Social.localUser.
                segmentations["user"] = Social.localUser.id;
                e.Segmentation = segmentations;
                Countly.Instance.PostEvent(e);

            }
            catch (Exception ex)
            {
                Debug.LogError("Problem with countly: " + ex);
            }



    }

    public void Event(string key, int sumValue)
    {
        if (countly)
            try
            {
                CountlyEvent e = new CountlyEvent();
                e.Count = 1;
                e.Key = key;
                // Sum carries the numeric value alongside the count of 1.
                e.Sum = sumValue;
                Dictionary<string, string> segmentations = new Dictionary<string, string>();
                segmentations["level"] = LevelManager.instance.loadingLevelTitle;
                segmentations["user"] = Social.localUser.id;
                e.Segmentation = segmentations;
                Countly.Instance.PostEvent(e);

            }
            catch (Exception ex)
            {
                Debug.LogError("Problem with countly: " + ex);
            }


    }

    public void Event(string key, int sumValue, Vector3 position)
    {
        if (countly)
            try
            {
                CountlyEvent e = new CountlyEvent();
                e.Count = 1;
                e.Key = key;
                e.Sum = sumValue;
                Dictionary<string, string> segmentations = new Dictionary<string, string>();
                // The position is sent as the text form of the Vector3.
                segmentations["position"] = position.ToString();
                segmentations["level"] = LevelManager.instance.loadingLevelTitle;
                segmentations["user"] = Social.localUser.id;
                e.Segmentation = segmentations;
                Countly.Instance.PostEvent(e);

            }
            catch (Exception ex)
            {
                Debug.LogError("Problem with countly: " + ex);
            }

    }

    public void Event(string key, string value)
    {
        if (countly)
            try
            {
                CountlyEvent e = new CountlyEvent();
                e.Count = 1;
                e.Key = key;

                Dictionary<string, string> segmentations = new Dictionary<string, string>();
                // The string overloads record the value and the level but no user id.
                segmentations["value"] = value;
                segmentations["value"] = value;
                segmentations["level"] = LevelManager.instance.loadingLevelTitle;

                e.Segmentation = segmentations;
                Countly.Instance.PostEvent(e);

            }
            catch (Exception ex)
            {
                Debug.LogError("Problem with countly: " + ex);
            }



    }

    public void Event(string key, string value, Vector3 position)
    {
        if (countly)
            try
            {
                CountlyEvent e = new CountlyEvent();
                e.Count = 1;
                e.Key = key;
                Dictionary<string, string> segmentations = new Dictionary<string, string>();
                segmentations["value"] = value;
                segmentations["position"] = position.ToString();
                segmentations["value"] = value;
                segmentations["level"] = LevelManager.instance.loadingLevelTitle;
                e.Segmentation = segmentations;
                Countly.Instance.PostEvent(e);

            }
            catch (Exception ex)
            {
                Debug.LogError("Problem with countly: " + ex);
            }

    }

    public void Event(string key, Dictionary<string, string> values)
    {
        if (countly)
            try
            {
                CountlyEvent e = new CountlyEvent();
                e.Count = 1;
                e.Key = key;
                Dictionary<string, string> segmentations = new Dictionary<string, string>();

                segmentations["level"] = LevelManager.instance.loadingLevelTitle;
                segmentations["user"] = Social.localUser.id;
                // The caller's entries are merged in after the level and user entries are set.
                segmentations.Merge(values);
                e.Segmentation = segmentations;
                Countly.Instance.PostEvent(e);



            }
            catch (Exception ex)
            {
                Debug.LogError("Problem with countly: " + ex);
            }
    }

    public void Send()
    {
    }



}
