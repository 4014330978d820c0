/*
 * Keeps a static registry of named data bundles and moves their changed values between the game
 * master and the other clients. On the game master every bundle is created as a DataBundleSender,
 * and Update sends each bundle's pending changes to the other clients once per frame, then clears
 * them. On other multiplayer clients, received tables are queued by UpdateQueues and applied only
 * once the lagged server time reaches their timestamp. A bundle's name is built from a type and an
 * optional id, so creator and reader must pass the same type and id. The registry is static and is
 * emptied only when this singleton is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets._Debug;
using Assets._Network.Codes;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using ExitGames.Client.Photon.Lite;
using UnityEngine;

internal class BundleManager : Singleton<BundleManager>
{
    #region Private Variables

    /// <summary>
    /// Holds (timestamp, received table) pairs in arrival order. UpdateBundleData only takes from
    /// the front, so entries are applied in arrival order, and an entry whose time has not come
    /// holds back every entry queued behind it.
    /// </summary>
    protected LinkedList<KeyValuePair<int, Hashtable>> propertiesQueue = new LinkedList<KeyValuePair<int, Hashtable>>();

    #endregion

    #region Public Methods

    public static IDataBundle NewBundle(int id = 0)
    {
        // Frame 1 is the method that called this one, so the bundle is named after the type that
        // declares that calling method.
        System.Diagnostics.StackFrame caller = new System.Diagnostics.StackFrame(1);
        Type className = caller.GetMethod().ReflectedType;
        return NewBundle(className, id);
    }

    public static IDataBundle NewBundle(Type parent, int id = 0)
    {
        // Example: a type Foo gives the name "Foo" with id 0 and "Foo3" with id 3. ToString on a
        // Type yields its full name, namespace included.
        string name = (id == 0 ? parent.ToString() : parent.ToString() + id);
        return NewBundle(name);
    }

    public static IDataBundle GetBundle(Type parent, int id = 0)
    {
        string name = (id == 0 ? parent.ToString() : parent.ToString() + id);
        return GetBundle(name);
    }

    #endregion

    #region Private Methods

    private static IDataBundle NewBundle(string bundleId)
    {
        // A name can be created only once until OnDestroy clears the registry; a second NewBundle
        // with the same type and id throws.
        if (bundles.ContainsKey(bundleId))
        {
            throw new Exception("Bundle " + bundleId + " already exists!");
        }
        // The kind is fixed at creation. The sending and full-sync paths cast every entry to
        // DataBundleSender, so they need each bundle to have been created while this client was
        // game master.
        IDataBundle bundle = NetworkManager.IsMultiplayerGameMaster ? new DataBundleSender(bundleId) : new DataBundle(bundleId);
        bundles[bundleId] = bundle;
        return bundle;
    }

    private static IDataBundle GetBundle(string bundleId)
    {
        if (bundles.ContainsKey(bundleId))
        {
            return bundles[bundleId];
        }
        // An unknown name throws instead of returning null, so GetBundle must run after the
        // matching NewBundle.
        throw new KeyNotFoundException();
    }

    private void Update()
    {
        UpdateOrSendBundleDataNow();
    }

    private static readonly Dictionary<string, IDataBundle> bundles = new Dictionary<string, IDataBundle>();

    /// <summary>
    /// Send bundle data right now completely. May be used when loading a new game to send 
    /// all set data before
    /// </summary>
    public void UpdateOrSendBundleDataNow()
    {
        // If we are simulating multiplayer, update bundle data on receivers... 
        if (!NetworkManager.IsMultiplayerGameMaster)
        {
            // A client that is not master only applies queued data, and only in multiplayer; in a
            // single-player session that is not master, this method does nothing.
            if (NetworkManager.instance.isMultiplayer)
            {
                UpdateBundleData();
            }
            return;
        }
        if (bundles.Count == 0) return;
        Hashtable properties = new Hashtable();
        foreach (KeyValuePair<string, IDataBundle> entry in bundles)
        {
            // Only bundles with pending changes go into the message, so a frame with no changes
            // sends nothing.
            if (((DataBundleSender)entry.Value).modified.Count > 0)
            {
                properties[entry.Key] = ((DataBundleSender)entry.Value).modified;
            }
        }
        if (properties.Count > 0)
        {
            NetworkManager.instance.SendBundleData(properties, true, 0, ReceiverGroup.Others);
            // Each sent modified table is cleared after the send, so the next frame carries only
            // changes made after this one.
            foreach (DictionaryEntry entry in properties)
            {
                ((Hashtable)entry.Value).Clear();
            }
        }
    }

    /// <summary>
    /// Update bundle properties delayed.
    /// </summary>
    public virtual void UpdateQueues(Hashtable hashtable)
    {
        // The received table must hold an int timestamp under key 1, or the cast throws. Key 2
        // holds the per-bundle values that UpdateBundleData later applies.
        int time = (int)hashtable[(byte)1];
        propertiesQueue.AddLast(new KeyValuePair<int, Hashtable>(time, hashtable));
    }

    /// <summary>
    /// Update bundled properties 
    /// </summary>
    public void UpdateBundleData()
    {
        // Example: server time 10000 ms with an interpolation lag of 100 ms applies every queued
        // entry stamped 9900 or earlier and leaves later ones for a later frame.
        int time = NetworkManager.instance.ServerTimeInMilliSeconds -
                   NetworkManager.InterpolationTimeLagInMilliseconds;
        while (propertiesQueue.Count != 0 && propertiesQueue.First.Value.Key <= time)
        {
            Hashtable properties = propertiesQueue.First.Value.Value;
            UpdateProperties((Hashtable)properties[(byte)2]);
            propertiesQueue.RemoveFirst();
        }
    }

    /// <summary>
    /// Update the bundle with the current properties
    /// </summary>
    /// <param name="prop"></param>
    public void UpdateProperties(Hashtable prop)
    {
        // prop maps a bundle name to a table of property byte to value. Each value goes through
        // setValue, so that bundle's change listeners fire. Names not in the registry are logged
        // and skipped.
        foreach (DictionaryEntry entry in prop)
        {
            Hashtable pair = (Hashtable)entry.Value;
            string bundleId = (string)entry.Key;
            if (bundles.ContainsKey(bundleId))
            {
                foreach (DictionaryEntry vProp in pair)
                {
                    bundles[bundleId].setValue((BundleProperty)(byte)vProp.Key, vProp.Value);
                }
            }
            else
            {
                DebugManager.LogWarning("Bundle " + bundleId + "does not exist", this);
            }
        }
    }

    /// <summary>
    /// Sends each bundle's whole data table, not only its pending changes, to the given receiver
    /// ids, and sends nothing when no bundles exist.
    /// </summary>
    public void ForceFullSync(int[] receivers)
    {
        Hashtable properties = new Hashtable();
        foreach (KeyValuePair<string, IDataBundle> entry in bundles)
        {
            properties[entry.Key] = ((DataBundleSender)entry.Value).data;
        }
        if (properties.Count > 0)
        {
            DebugManager.LogCommand(this);
            NetworkManager.instance.SendBundleData(properties, receivers);
        }
    }


    #endregion

    protected override void OnDestroy()
    {
        // The registry is static and would otherwise outlive this instance. Clearing it lets the
        // same names be created again later.
        bundles.Clear();
        base.OnDestroy();
    }
}
