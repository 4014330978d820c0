/*
 * Parses a replay stream. The constructor reads a fixed header (winner team, length in seconds,
 * version string, map type, map asset) and then a length-prefixed serialized player array. After
 * that, GetNewPropertiesPacket reads the following length-prefixed blocks, one per call.
 * GetReplayDeSerializer picks the download host and path by build stage.
 */
using System;
using Assets._Client;
using Assets._Network;
using ExitGames.Client.Photon;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using BinaryReader = System.IO.BinaryReader;

public class ReplayDeSerializer : StreamingDownloader
{
    private byte[] lastReadBytes;
    private int lastReadBytesCount;
    

    public IPlayer[] Players { get; private set; }

    public MapType MapType { get; private set; }
    public string MapAsset { get; private set; }
    public int StartGameTime { get; private set; }
    public float GameLength { get; private set; }
    public Team WinnerTeam { get; private set; }
    public string FullVersion { get; private set; }

    /// <summary>
    /// Fields are read in this exact order, so reordering one shifts every later read. A null
    /// player block disposes the downloader before throwing.
    /// </summary>
    private ReplayDeSerializer(string host, string uri, bool startDownload = true) : base(host, uri, startDownload)
    {
        WinnerTeam = (Team)Reader.ReadByte();
        GameLength = Reader.ReadSingle();
        FullVersion = Reader.ReadString();
	    MapType = (MapType)Reader.ReadByte();
        MapAsset = Reader.ReadString();
	    Players = (IPlayer[])Protocol.Deserialize(Load());
        if (Players == null)
        {
            Dispose();
            throw new Exception("Wrong replay format");
        }

        Debug.Log("Replay version " + FullVersion);
        Debug.Log("Winner team " + WinnerTeam);
        var time = TimeSpan.FromSeconds(GameLength);
        Debug.Log("Replay time " + $"{time.Minutes:D2}:{time.Seconds:D2}");
    }


    public static ReplayDeSerializer GetReplayDeSerializer(string region, string matchID)
    {
        if (Singleton<BuildInfo>.instance.stage == Stage.PRODUCTION)
        {
            var host = region;
            var file = "/replays/replay";
            
            // In production the region is the host and the match ID is appended to the path.
            return new ReplayDeSerializer(host, file + matchID);
        }

        var host2 = "gamedata.example";
        var file2 = "/moba/gameData/_replays/replay";
        // Other stages use a fixed host and path, and a null or empty match ID adds nothing to the
        // path.
        return new ReplayDeSerializer(host2, file2 + (string.IsNullOrEmpty(matchID) ? "" : matchID));
    }

    /// <summary>
    /// Each block is an Int32 byte count followed by that many bytes, e.g. 40 followed by 40 bytes.
    /// </summary>
    private byte[] Load()
    {
        var length = Reader.ReadInt32();
        return Reader.ReadBytes(length);
    }


    public PropertiesPacket LastPropertiesPacket { get; private set; }
    public PropertiesPacket GetNewPropertiesPacket()
    {
        // Returns null once no bytes remain. A block that is not a Hashtable reaches
        // PropertiesPacket as null.
        if (AvailableBytes <= 0)
            return null;

        LastPropertiesPacket = new PropertiesPacket(Protocol.Deserialize(Load()) as Hashtable);

        return LastPropertiesPacket;
    }
}
