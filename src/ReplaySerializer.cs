/*
 * Records a match into memory and writes it out as a replay file. The constructor writes version,
 * map type, map asset and the serialized players into the main stream, then subscribes to game
 * start and game end. While the game runs, each Serialize call appends one length-prefixed packet
 * timed from game start. Game end writes the winner and duration to a separate header stream.
 * UploadFile writes the header and then the main stream to a file named by match id, passes it to
 * FileUploader and disposes everything.
 */
using System;
using System.IO;
using Assets._Client;
using Assets._Network;
using Assets.game;
using ExitGames.Client.Photon;

public class ReplaySerializer : IDisposable
{
    private bool gameStarted;
    /// <summary>
    /// Holds game start in milliseconds, the same unit as the ServerTimeInMilliSeconds it is
    /// subtracted from.
    /// </summary>
    private int gameStartedTime;

    private string filename;

    private long matchID;
    private MemoryStream header;
    private BinaryWriter headerWriter;

    private MemoryStream mainStream;
    private BinaryWriter mainWriter;
    private bool gameHasEnded;
    private bool disposed;

    public ReplaySerializer(MapType mapType, string mapAsset, IPlayer[] players)
    {
        header = new MemoryStream();
        headerWriter = new BinaryWriter(header);

        // The main stream starts with 2 MiB of capacity, so appending packets seldom forces a
        // reallocation.
        mainStream = new MemoryStream(2 * 1024 * 1024);
        mainWriter = new BinaryWriter(mainStream);
        mainWriter.Write(BuildInfo.instance.FullVersion);
        mainWriter.Write((byte)mapType);
        mainWriter.Write(mapAsset);

        // The players become the first length-prefixed record, written after the version, map type
        // and map asset fields.
        Save(Protocol.Serialize(players));

        GameManager.instance.onGameStartEvent += OnGameStart;
        GameManager.instance.onGameEndEvent += OnGameEnd;
    }

    private void OnGameStart()
    {
        gameStarted = true;
        // For example, a GameStartTime of 12.5 becomes 12500. The cast truncates any fraction of a
        // millisecond.
        gameStartedTime = (int)(GameManager.instance.GameStartTime * 1000.0f);
    }

    private void OnGameEnd(Team team, float timeSinceStart)
    {
        gameHasEnded = true;
        // The match id is read at game end and later names the output file.
        matchID = NetworkManager.instance.CurrentRoom.matchID;
        headerWriter.Write((byte)team);
        headerWriter.Write(timeSinceStart);
    }

    public void Serialize(PropertiesPacket packet)
    {
        // Packets that arrive before the start event or after game end are dropped.
        if (gameStarted && !gameHasEnded)
        {
            Save(Protocol.Serialize(packet.GetAllData(NetworkManager.instance.ServerTimeInMilliSeconds - gameStartedTime)));
        }
    }

    private void Save(byte[] buff)
    {
        // Every record is an Int32 length followed by that many bytes, so a reader can walk the
        // stream one record at a time.
        mainWriter.Write(buff.Length);
        mainWriter.Write(buff);
    }

    public void UploadFile()
    {
        if (!gameHasEnded)
        {
            // If the game has not ended, the header gets no winner and the time elapsed so far.
            // For example, a server time of 95000 ms with a start of 5000 ms gives 90.0 s.
            Team winner = Team.None;
            float gameStartedTimeInSeconds = 0.001f * (NetworkManager.instance.ServerTimeInMilliSeconds - gameStartedTime);
            OnGameEnd(winner, gameStartedTimeInSeconds);
        }

        // The replay file holds the header first, then the recording, as ReplayDeSerializer reads it;
        // it is posted to the data server's gameData/_replays/ folder, where ReplayDeSerializer looks.
        filename = Path.Combine(UnityEngine.Application.temporaryCachePath, "gameData/_replays/replay" + matchID);
        // Creating the folder first lets File.Create succeed even when the cache has no replay
        // folder yet.
        Directory.CreateDirectory(Path.GetDirectoryName(filename));
        using (FileStream file = File.Create(filename))
        {
            // CopyStream rewinds each source itself, so Position does not need resetting after
            // writing.
            CopyStream(header, file);
            CopyStream(mainStream, file);
        }
        Singleton<FileUploader>.instance.UploadFileFromDir(filename, "gameData/_replays/");

        // After this call the streams are disposed and the events unsubscribed, so any further
        // Serialize call would write to a disposed stream.
        Dispose();
    }

    /// <summary>
    /// Copies from the start of input in 4096-byte chunks until Read returns 0. Because Position is
    /// reset, input must be seekable.
    /// </summary>
    public static void CopyStream(Stream input, Stream output)
    {
        var buffer = new byte[4096];
        input.Position = 0;
        while (true)
        {
            int read = input.Read(buffer, 0, buffer.Length);
            if (read <= 0)
            {
                return;
            }
            output.Write(buffer, 0, read);
        }
    }

    /* Dispose data when done */
    public void Dispose()
    {
        // Repeated calls return at once, so disposing more than once does no harm.
        if (disposed)
        {
            return;
        }

        disposed = true;

        if (header != null)
        {
            header.Dispose();
            header = null;
        }

        if (mainStream != null)
        {
            mainStream.Dispose();
            mainStream = null;
        }

        // If GameManager is already gone, there are no event subscriptions left to remove.
        if (GameManager.instance == null)
        {
            return;
        }

        GameManager.instance.onGameStartEvent -= OnGameStart;
        GameManager.instance.onGameEndEvent -= OnGameEnd;
    }
}
