/*
 * Records each player's per-frame inputs and positions during a match, saves them as a binary
 * replay, loads them back for playback, and exchanges them with an online match server. A replay
 * image has four parts in a fixed order: a length-prefixed meta block (match data, then players),
 * a length-prefixed character-change block, all input records, then all position records. Both
 * record sections are frame-major: each frame holds one record per player, in `_players` order.
 * While recording, bytes are appended to static memory streams, or to debug files, and Save
 * concatenates them. Playback fills per-slot lists from a local file, from three split files, or
 * from downloaded base64 chunks. The serialization buffers are static, so every instance shares
 * the same scratch memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System.Linq;

using BeldeTec.Core;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;

public class MatchReplay : IDisposable
{
	private const int ESTIMATED_FRAMES = 60 * 60 * 15 + 100;

	/// <summary>
	/// Buffer size passed to the FileStreams that InitializeFileStream opens.
	/// </summary>
	private static readonly int FILE_BUFFER_SIZE = 4096;
    public static readonly string REPLAY_FOLDER_NAME = "Replays";
	/// <summary>
	/// Size of `_tmpSerializeBuffer`. An entire meta block or character-change block, including its
	/// length prefix, is built in that buffer, so it must fit in this many bytes. The readers
	/// reject any larger block.
	/// </summary>
	private static readonly int TMP_BUFFER_SIZE = 1024;

    /// <summary>
    /// True only for instances made by the recording constructor. Every load and download path sets
    /// it false, and most public methods check it before doing anything.
    /// </summary>
    private bool _recording;

    private MatchReplayData _matchMeta;
    private List<MatchReplayPlayer> _players;
    /// <summary>
    /// Holds at most one entry per (playerIndex, frame) pair, because SetPlayerDataChange replaces
    /// a matching entry instead of adding a second one.
    /// </summary>
    private List<MatchReplayPlayerDataChange> _characterChanges;
    private int _currentRoundIndex; // The index of the round currently played

    /// <summary>
    /// Indexed by player slot 0–3, not by position in `_players`, so slots with no player keep
    /// empty lists. These lists are filled only on playback; recording writes straight to
    /// `_recordedInputs`.
    /// </summary>
    private List<InputEvents[]>[] _inputs; //[playerIndex][frameNumber]
    private List<Vector2>[] _positions; //[playerIndex][frameNumber]

    /// <summary>
    /// While recording, these receive one record per AddPlayerInputsAndPosition call, in call
    /// order. They are either the shared static caches or, in special debug mode, files.
    /// </summary>
    private Stream _recordedInputs;
    private Stream _recordedPositions;
    /// <summary>
    /// One counter per player slot, raised on every AddPlayerInputsAndPosition call for that slot,
    /// so it equals the number of frames recorded for that player.
    /// </summary>
    private int[] _recordedFramesCount;

    #region Upload Replay
    //-- Upload replay online.
    private bool _matchUploadStarted;
    /// <summary>
    /// Once set, it is never cleared, so no input upload is attempted again for this instance.
    /// </summary>
    private bool _matchUploadFailed;
    /// <summary>
    /// Stays true while an upload request is in flight, so a second UploadInputs call cannot send
    /// overlapping data.
    /// </summary>
    private bool _isUploadingInputs;
    #endregion
    #region Load Online Replay
    /// <summary>
    /// Set from whether the download response contains a "live" key. It gates DownloadReplayInputs
    /// and stops a live match from being saved locally.
    /// </summary>
    private bool _isLiveMatch;
    /// <summary>
    /// Number of input chunks received so far. It is sent as "dChk" with each follow-up inputs
    /// request and grows by the chunk count of every reply.
    /// </summary>
    private int _downloadedInputChunks;
    private bool _isDownloadingInputs;
    #endregion

    private bool _metaLoaded;

	/// <summary>
	/// Static scratch space shared by every instance and every read/write step. Each method starts
	/// at offset 0, so its contents are valid only until the next serialization call.
	/// </summary>
	private static byte[] _tmpSerializeBuffer;
    /// <summary>
    /// Hold only the frames recorded since the last upload. InitializeUploadStreams empties them
    /// after every send.
    /// </summary>
    private static MemoryStream _uploadInputs;
    private static MemoryStream _uploadPositions;
    private int _uploadedFramesCount;

    /// <summary>
    /// Kept across instances. Each recording or save clears them with SetLength(0) rather than
    /// allocating new ones, and Dispose never closes them.
    /// </summary>
    private static MemoryStream _outputStreamCache;
    private static MemoryStream _inputsStreamCache;
    private static MemoryStream _positionsStreamCache;

    private bool gameTagsLoaded;

    
    /// <summary>
    /// Runs once per application domain. A MemoryStream grows beyond its initial capacity when
    /// needed, so these sizes are only starting points.
    /// </summary>
    static MatchReplay()
    {
		_outputStreamCache = new MemoryStream(5*1024*1024); //5 MB
		_tmpSerializeBuffer = new byte[TMP_BUFFER_SIZE];
    }

    /// <summary>
    /// Recording constructor. Fewer than one round throws. The match timestamp is stored in
    /// DateTime binary form; CreateFileName later converts it with ReadDateTime. One empty round
    /// object is created per round, and rounds are filled in by FinishRound.
    /// </summary>
    public MatchReplay(MatchReplayData matchData, int rounds = 1)
    {
        if(rounds < 1) throw new ArgumentOutOfRangeException("rounds");
        
        _recording = true;
        _matchMeta = matchData;
        _matchMeta.dateTime = Singleton<OnlineHelper>.Instance.GetRealTime().ToBinary();
        _matchMeta.rounds = new MatchReplayRound[rounds];
        for (int i = 0; i < rounds; i++)
        {
            _matchMeta.rounds[i] = new MatchReplayRound();
        }
        _currentRoundIndex = 0;
        _players = new List<MatchReplayPlayer>();
        _characterChanges = new List<MatchReplayPlayerDataChange>();
        // Four slots, so every player index passed in while recording must be in the range 0–3.
        _recordedFramesCount = new int[4];
        _uploadedFramesCount = 0;

        // Special debug mode streams inputs and positions straight into files in the replay
        // folder. AfterAllInputsAddedForCurrentFrame rewrites the meta file every frame, and Save
        // then does nothing.
        if (GameplayController.DEBUG.saveSpecialReplay)
        {
            string dir = Path.Combine(Singleton<StorageHelper>.Instance.PersistentDataPath, REPLAY_FOLDER);
            _recordedInputs = new FileStream(Path.Combine(dir, "_inputs"), FileMode.Create, FileAccess.Write);
            _recordedPositions = new FileStream(Path.Combine(dir, "_positions"), FileMode.Create, FileAccess.Write);
            _specialReplayMetaFilePath = Path.Combine(dir, "_meta");
        }
        else
        {
            if (_inputsStreamCache == null)
            {
				_inputsStreamCache = new MemoryStream (216400 * NordevexTools.playerInputsSize); //216400 approximately the max frames reached in an epic match
            }
            if (_positionsStreamCache == null)
            {
				_positionsStreamCache = new MemoryStream (216400 * NordevexTools.playerPositionSize); //216400 approximately the max frames reached in an epic match
            }
            _recordedInputs = _inputsStreamCache;
            // Discards the previous match's bytes but keeps the allocated capacity.
            _recordedInputs.SetLength(0);
            _recordedPositions = _positionsStreamCache;
            _recordedPositions.SetLength(0);
        }
    }

    /// <summary>
    /// Loads a local replay. The reads must follow the write order: meta, character changes,
    /// inputs, then positions, because each reader continues from where the previous one stopped in
    /// the same stream. With loadMetaOnly, the frame lists are not created.
    /// </summary>
    public MatchReplay(string filePath, bool loadMetaOnly)
    {
        _recording = false;
        FilePath = filePath;

        // The path is relative to the replay folder under persistent data, and the read is made
        // for the main player's platform id.
        byte[] fileContent = StorageHelper.ReadFile(
            Singleton<MenuSelections>.Instance.MainPlayerSetup.LocalPlatformUId,
            Path.Combine(REPLAY_FOLDER, filePath),
            StorageHelper.PathType.PersistentDataPath,
            SaveType.Replay);
        
        MemoryStream fs = new MemoryStream(fileContent, false);

        ReadMatchReplayMeta(fs);
        _metaLoaded = true;

        if (!loadMetaOnly)
        {
            ReadCharacterChanges(fs);
            LoadMatchReplayInputs(fs);
            LoadPositions(fs);
        }

        fs.Close();
    }

    /// <summary>
    /// Online replay placeholder holding only a match id. Metadata, players and frames arrive later
    /// through DownloadReplay, so `_players` stays null until then.
    /// </summary>
    public MatchReplay(string matchId)
    {
        _recording = false;
        _matchMeta = new MatchReplayData() { matchId = matchId };
        _characterChanges = new List<MatchReplayPlayerDataChange>();
        _metaLoaded = false;
    }

    /// <summary>
    /// Loads the three split files written by special debug mode. These files contain no
    /// character-change block, so the list stays empty.
    /// </summary>
    public MatchReplay(string metaFile, string inputsFile, string positionsFile)
    {
        _recording = false;
        _characterChanges = new List<MatchReplayPlayerDataChange>();
        using (FileStream fs = new FileStream(metaFile, FileMode.Open, FileAccess.Read))
        {
            ReadMatchReplayMeta(fs);
            fs.Close();
        }

        using (FileStream fs = new FileStream(inputsFile, FileMode.Open, FileAccess.Read))
        {
            LoadMatchReplayInputs(fs);
            fs.Close();
        }

        using (FileStream fs = new FileStream(positionsFile, FileMode.Open, FileAccess.Read))
        {
            LoadPositions(fs);
            fs.Close();
        }
    }



	public static string REPLAY_FOLDER
    {
        get
        {
            return REPLAY_FOLDER_NAME;
        }
    }

    public bool IsRecording { get { return _recording; } }
    public bool MetadataLoaded
    {
        get { return _metaLoaded; }
    }

    public int CurrentRoundIndex { get { return _currentRoundIndex; } set { _currentRoundIndex = value; } }
    /// <summary>
    /// Throws if `_currentRoundIndex` is outside the rounds array, or if no rounds exist yet.
    /// </summary>
    public MatchReplayRound CurrentRound { get { return _matchMeta.rounds[_currentRoundIndex]; } }


    public bool GamerTagLoaded
    { get; set; }
    public MatchReplayData MatchReplayMeta
    { get { return _matchMeta; } }
    public List<MatchReplayPlayer> MatchReplayPlayers
    { get { return _players; } }
    public List<MatchReplayPlayerDataChange> CharacterChanges
    { get { return _characterChanges; } }
    public string FilePath
    {
        get;
        private set;
    }

    public bool IsLiveMatch { get { return _isLiveMatch; } }
    /// <summary>
    /// FilePath is set only by the local-file constructor, and the three-file constructor never
    /// sets `_metaLoaded`. So this is true only after a successful DownloadReplay.
    /// </summary>
    public bool IsOnlineReplay { get { return (!_recording && _metaLoaded) && (string.IsNullOrEmpty(FilePath)); } }
    public bool OutOfSyncError { get; set; }

    public void LoadPlayerGamertags()
    {
        List<string> playerProfileIds = new List<string>(_players.Count);
        for (int i = 0; i < _players.Count; i++)
        {
            if (!string.IsNullOrEmpty(_players[i].playerId))
                playerProfileIds.Add(_players[i].playerId);
        }

        GamerTagLoaded = true;
    }

    /// <summary>
    /// Builds a name from the version, the local match time and the hero names. charsString starts
    /// as a single space, so the length check always passes and every hero gets a leading dash. For
    /// heroes A and B, it becomes " -A-B", giving "1_0 &lt;time&gt; -A-B.br" for version "1.0".
    /// Players whose hero info is not found are left out.
    /// </summary>
    public string CreateFileName()
    {
        //first get the names of the chars used
        string charsString = string.Empty;
        charsString += " ";
        for (int i = 0, q = _players.Count; i < q; i++)
        {
            HeroInfo characterInfo = EntryPoint.GLOBAL_CONFIG.store.GetHeroInfo(_players[i].characterId);
            if (characterInfo)
            {
                if (charsString.Length > 0) charsString += "-";
                charsString += Localization.Get(characterInfo.displayName, true);
            }
        }

        return _matchMeta.version.Replace('.', '_') + " " + ReadDateTime(_matchMeta.dateTime).ToString("yyyy_MM_dd H_mm_ss") + charsString + ".br";
    }

    /// <summary>
    /// Opens the path for writing when recording and for reading otherwise, allowing other readers
    /// in both cases.
    /// </summary>
    FileStream InitializeFileStream(string filePath)
    {
        if (_recording)
            return new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read, FILE_BUFFER_SIZE);
        else
            return new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, FILE_BUFFER_SIZE);
    }

    /// <summary>
    /// Marks the current round as finished. Only the last round also marks the whole match as
    /// finished, which UploadInputs then reports as "fin".
    /// </summary>
    public void OnGameplayFinished()
    {
        MatchReplayRound round = _matchMeta.rounds[_currentRoundIndex];
        round.finished = true;

        if (_currentRoundIndex == _matchMeta.rounds.Length - 1)
        {
            _matchMeta.gameFinished = true;
        }
    }
    /// <summary>
    /// Closes the current recording round using the first listed player's frame counter as the
    /// clock. For example, a round starting at frame 0 with 3600 frames recorded gets framesCount
    /// 3600, and the next round gets startFrame 3600. On the last round the index stays put.
    /// </summary>
    public void FinishRound()
    {
        if (_recording)
        {
            //--Set length of current round data
            MatchReplayRound round = _matchMeta.rounds[_currentRoundIndex];
            int playerIndex = _players[0].index;
            round.framesCount = _recordedFramesCount[playerIndex] - round.startFrame;

            //--Prepare start frame and length for next round
            if (_currentRoundIndex < _matchMeta.rounds.Length - 1)
            {
                _currentRoundIndex++;
                round = _matchMeta.rounds[_currentRoundIndex];
                round.startFrame = _recordedFramesCount[playerIndex];
                round.framesCount = 0;
            }
        }
    }
    /// <summary>
    /// Playback counterpart of FinishRound. It only advances the index and stops at the last round.
    /// </summary>
    public void NextRound()
    {
        if (!_recording && _currentRoundIndex < _matchMeta.rounds.Length - 1)
            _currentRoundIndex++;
    }

    /// <summary>
    /// Returns null when saved or skipped, and an error message when the frame counts disagree.
    /// When recording, final stats are first copied from the live character controllers into the
    /// matching players by slot index, with the copy written back into the list. An online replay
    /// that is not live is saved under its version and match id.
    /// </summary>
    public string Save(bool forceSaveNow=false)
    {
        if (GameplayController.DEBUG.saveSpecialReplay)
            return null;
        if (_recording)
        {
            int playerCount = _players.Count;
            foreach (var p in GameplayController.Instance.CharacterControllers)
            {
                for (int i = 0; i < playerCount; i++)
                {
                    MatchReplayPlayer player = _players[i];
                    if (player.index == (byte)p.Player.index)
                    {
                        player.stats = p.statistics.playerStats;
                        _players[i] = player;
                    }                    
                }
            }

            string fileName = CreateFileName();
            return SaveReplayToFile(fileName, forceSaveNow);
        }
        else if (IsOnlineReplay && !_isLiveMatch)
        {
            string fileName = _matchMeta.version.Replace('.', '_') + " " + _matchMeta.matchId + ".br";
            return SaveReplayToFile(fileName, forceSaveNow);
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Builds the whole file image in `_outputStreamCache` and passes its buffer and length to
    /// StorageHelper. While recording, every player must have the same number of frames as the
    /// first player, because the readers take one shared frame count from the meta block.
    /// </summary>
    private string SaveReplayToFile(string fileName, bool forceSaveNow)
    {
        string result = null;

        if (!_recording && !IsOnlineReplay)
	        return result;

		_outputStreamCache.SetLength (0);
        int p0Index = _players[0].index;
        bool matchInputsValid = true;

        if (_recording)
        {
            //--Save max frames count
            _matchMeta.framesCount = _recordedFramesCount[p0Index];
            for (int i = 0, q = _players.Count; i < q; i++)
            {
                if (_recordedFramesCount[_players[i].index] != _matchMeta.framesCount)
                {
                    matchInputsValid = false;
                    break;
                }
            }
        }

        if (matchInputsValid)
        {
            WriteMatchReplayMeta(_outputStreamCache);
            WriteCharacterChanges(_outputStreamCache);
            if (_recording)
            {
				// The recorded bytes are already frame-major in `_players` order, so they are
				// appended unchanged after the two headers.
				_outputStreamCache.Write (_inputsStreamCache.GetBuffer(), 0, (int)_inputsStreamCache.Length);
				_outputStreamCache.Write (_positionsStreamCache.GetBuffer(), 0, (int)_positionsStreamCache.Length);
            }
            else
            {
                // Loaded replays have no raw bytes, so the frame lists are encoded again in the
                // same layout.
                WriteAllInputsToStream(_outputStreamCache);
                WriteAllPositionsToStream(_outputStreamCache);
            }

            // If any of these singletons is missing, nothing is stored, but the method still
            // returns null.
            if (Singleton<StorageHelper>.Instance && Singleton<MenuSelections>.Instance && Singleton<MenuSelections>.Instance.MainPlayerSetup != null)
            {
				Singleton<StorageHelper>.Instance.SaveReplay(Singleton<MenuSelections>.Instance.MainPlayerSetup.LocalPlatformUId, fileName, _outputStreamCache.GetBuffer(), _outputStreamCache.Length, forceSaveNow);
            }
        }
        else
        {
            result = "Error saving replay!";
            Debug.LogError("Can't save replay. Players don't have the same number of frame inputs!");
        }

        return result;
    }


    /// <summary>
    /// Creates all four slot lists, with capacity set to the match frame count, then reads that
    /// many frames for the listed players. Nothing is created when there are no players.
    /// </summary>
    void LoadMatchReplayInputs(Stream s)
    {
        int _playersCount = _players.Count;
        if (_playersCount > 0)
        {
            //Create the input lists. Reserve the exact size of the match frames
            _inputs = new List<InputEvents[]>[4];
            for (int i = 0; i < 4; i++)
                _inputs[i] = new List<InputEvents[]>(_matchMeta.framesCount);

            ReadMatchReplayInputs(s, _matchMeta.framesCount);
        }
    }

    void LoadPositions(Stream s)
    {
        int _playersCount = _players.Count;
        if (_playersCount > 0)
        {
            //Create the position lists. Reserve the exact size of the match frames
            _positions = new List<Vector2>[4];
            for (int i = 0; i < 4; i++)
                _positions[i] = new List<Vector2>(_matchMeta.framesCount);

            ReadPositions(s, _matchMeta.framesCount);
        }
    }

    /// <summary>
    /// Layout: an int length prefix, then the match data, a byte player count, and each player. The
    /// prefix counts only the bytes after itself. For example, 200 bytes of match data, a 1-byte
    /// count and two 50-byte players give headerSize 301. The seek puts the block at the start of
    /// the stream, which Save has just cleared.
    /// </summary>
    void WriteMatchReplayMeta(Stream s)
    {
        s.Seek(0, SeekOrigin.Begin); //start writing from beggining; meta will allways be at the start of the file

        int streamOffset = BinarySerializable.INT_SIZE;

        //write match tags
        streamOffset += _matchMeta.WriteToBuffer(_tmpSerializeBuffer, streamOffset);

        //write player metadata
        byte playerCount = (byte)_players.Count;
        streamOffset += BinarySerializable.Write(playerCount, _tmpSerializeBuffer, streamOffset);
        if (playerCount > 0)
        {
            for (int i = 0; i < playerCount; i++)
            {
                streamOffset += _players[i].WriteToBuffer(_tmpSerializeBuffer, streamOffset);
            }
        }

        int headerSize = streamOffset - BinarySerializable.INT_SIZE;
        BinarySerializable.Write(headerSize, _tmpSerializeBuffer, 0);

        s.Write(_tmpSerializeBuffer, 0, streamOffset);
        s.Flush();
    }

    /// <summary>
    /// Does nothing while recording. A short read, a length outside 0 to buffer size, more than
    /// four players, or a player index of 4 or above throws, because slot arrays have four entries.
    /// An existing `_matchMeta` is reused and filled in; otherwise a new one is created.
    /// </summary>
    void ReadMatchReplayMeta(Stream s)
    {
        if (_recording) return;

        s.Seek(0, SeekOrigin.Begin); //read from beginning; particularly needed for downloaded online replays

        int bytesRead = s.Read(_tmpSerializeBuffer, 0, BinarySerializable.INT_SIZE);
        if(bytesRead < BinarySerializable.INT_SIZE)
            throw new IndexOutOfRangeException();

        int headerSize;
        BinarySerializable.Read(out headerSize, _tmpSerializeBuffer, 0);
        if (headerSize < 0 || headerSize > _tmpSerializeBuffer.Length)
            throw new IndexOutOfRangeException();

        bytesRead = s.Read(_tmpSerializeBuffer, 0, headerSize);
        if (bytesRead < headerSize)
            throw new IndexOutOfRangeException();

        int streamOffset = 0;
        if (_matchMeta == null)
            _matchMeta = new MatchReplayData();

        //read match tags
        streamOffset += _matchMeta.ReadFromBuffer(_tmpSerializeBuffer, streamOffset);

        //read match players
        byte playerCount;
        streamOffset += BinarySerializable.Read(out playerCount, _tmpSerializeBuffer, streamOffset);
        if (playerCount > 4)
            throw new Exception("too many players!");

        _players = new List<MatchReplayPlayer>(playerCount);
        if (playerCount > 0)
        {
            for (int i = 0; i < playerCount; i++)
            {
                MatchReplayPlayer player = new MatchReplayPlayer();
                streamOffset += player.ReadFromBuffer(_tmpSerializeBuffer, streamOffset);
                if (player.index >= 4)
                    throw new IndexOutOfRangeException();

                _players.Add(player);
            }
        }
    }

    /// <summary>
    /// Expects frame-major records, each playerInputsSize bytes, with players in `_players` order.
    /// Each record is decoded with the character input references and appended to that player's
    /// slot list. Because it appends, repeated calls extend the lists, which is how downloaded
    /// chunks add up. A short read throws.
    /// </summary>
    void ReadMatchReplayInputs(Stream fs, int framesCount)
    {
        RewiredInputReference[] inputRefs = ManagerBase<RewiredInputManager>.Instance.GetInputReferences(NordevexInputCategory.Character);

        int playerCount = _players.Count;
		int bytesRead;
        for (int i = 0; i < framesCount; i++)
        {
            for (int j = 0; j < playerCount; j++)
            {
                int playerIndex = _players[j].index;

                int POSFrameNumberSize = NordevexTools.playerInputsSize;
                bytesRead = fs.Read(_tmpSerializeBuffer, 0, POSFrameNumberSize);
                if (bytesRead < POSFrameNumberSize)
                    throw new ApplicationException("Error reading inputs from replay!");

                _inputs[playerIndex].Add(NordevexTools.PlayerInputsFromBytes(inputRefs, _tmpSerializeBuffer, 0));
            }
        }
    }

    /// <summary>
    /// Same frame-major, player-ordered walk as ReadMatchReplayInputs, but reading
    /// playerPositionSize bytes per record into the position lists. A short read throws.
    /// </summary>
    void ReadPositions(Stream s, int framesCount)
    {
		int bytesRead;
        int playerIndex;

        int playerCount = _players.Count;
        for (int i = 0; i < framesCount; i++)
        {
            for (int j = 0; j < playerCount; j++)
            {
                playerIndex = _players[j].index;

                int POSFrameNumberSize = 0;
				bytesRead = s.Read (_tmpSerializeBuffer, 0, POSFrameNumberSize + NordevexTools.playerPositionSize);
                if (bytesRead < POSFrameNumberSize + NordevexTools.playerPositionSize)
                    throw new ApplicationException("Error reading positions from replay!");

				var position = NordevexTools.PlayerPositionFromBytes(_tmpSerializeBuffer, 0);
				_positions [playerIndex].Add (position);
            }
        }
    }

    /// <summary>
    /// Writes in the order ReadMatchReplayInputs expects. The frame count comes from the first
    /// listed player's list, so the other players must have at least that many frames.
    /// </summary>
    void WriteAllInputsToStream(Stream s)
    {
        int playerCount = _players.Count;
        if (playerCount > 0)
        {
            int p0Index = _players[0].index;
            int framesCount = _inputs[p0Index].Count;
            for (int i = 0; i < framesCount; i++)
            {
                for (int j = 0; j < playerCount; j++)
                {
                    int playerIndex = _players[j].index;

					NordevexTools.PlayerInputsToBytes(_inputs[playerIndex][i], _tmpSerializeBuffer, 0); //write inputs
					s.Write(_tmpSerializeBuffer, 0, NordevexTools.playerInputsSize);
                }
            }
        }
    }

    /// <summary>
    /// Ignored unless recording. The order in which players are added sets the per-frame record
    /// order and decides which player serves as the frame-count reference.
    /// </summary>
    public void AddPlayer(MatchReplayPlayer matchReplayPlayer)
    {
        if (_recording)
        {
            _players.Add(matchReplayPlayer);
        }
    }


    /// <summary>
    /// Linear search by slot index rather than by list position. Returns null when no player has
    /// that index.
    /// </summary>
    public MatchReplayPlayer GetPlayer(int playerIndex)
    {
        for (int i = 0, q = _players.Count; i < q; i++)
        {
            MatchReplayPlayer player = _players[i];
            if (player.index == playerIndex)
                return player;
        }

        return null;
    }

    /// <summary>
    /// Replaces the first player with the same slot index. A player with an unknown index is not
    /// added.
    /// </summary>
    public void SetPlayer(MatchReplayPlayer replayPlayer)
    {
        for (int i = 0, q = _players.Count; i < q; i++)
        {
            if (_players[i].index == replayPlayer.index)
            {
                _players[i] = replayPlayer;
                break;
            }
        }
    }

    /// <summary>
    /// frameIndex is relative to the round. For example, frame 10 of a round starting at 3600 reads
    /// entry 3610. Past the loaded frames it returns null, as happens in a live match before the
    /// next chunk arrives.
    /// </summary>
    public InputEvents[] GetFrameInputsForPlayer(int playerIndex, int frameIndex, int roundIndex = -1)
    {
        if (_recording) return null;

        var inputs = _inputs[playerIndex];
        if (roundIndex < 0) roundIndex = _currentRoundIndex;
        var round = _matchMeta.rounds[roundIndex];
        frameIndex += round.startFrame;
        if (frameIndex < inputs.Count)
        {
            return inputs[frameIndex];
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Same search as GetPlayer.
    /// </summary>
    public MatchReplayPlayer GetPlayerInfo(int playerIndex)
    {
        for (int i = 0, q = _players.Count; i < q; i++)
        {
            MatchReplayPlayer player = _players[i];
            if (player.index == playerIndex)
                return player;
        }

        return null;
    }

    /// <summary>
    /// Converts the stored binary form back to a DateTime and then to the local time zone.
    /// </summary>
    public static DateTime ReadDateTime(long binaryDateTime)
    {
        DateTime date = DateTime.FromBinary(binaryDateTime);
        DateTime localTime = date.ToLocalTime();
        return localTime;
    }

    /// <summary>
    /// Must be called once per player per frame, in `_players` order. The byte streams hold no
    /// player or frame tags, so readers rely on that order. The position encoding reuses the
    /// scratch buffer only after the input bytes have been written out.
    /// </summary>
    public void AddPlayerInputsAndPosition(int playerIndex, InputEvents[] inputs, Vector2 position)
    {
        if (_recording)
        {
            //frame inputs
			NordevexTools.PlayerInputsToBytes (inputs, _tmpSerializeBuffer, 0); //write boolean inputs
            
            _recordedInputs.Write(_tmpSerializeBuffer, 0, NordevexTools.playerInputsSize);
            _recordedInputs.Flush();

            //--Add it to the upload buffer
            if (_matchUploadStarted && (_uploadInputs != null) && !_matchUploadFailed)
            {
				_uploadInputs.Write(_tmpSerializeBuffer, 0, NordevexTools.playerInputsSize);
            }

            //frame positions
			NordevexTools.PlayerPositionToBytes(position, _tmpSerializeBuffer, 0);

            _recordedPositions.Write(_tmpSerializeBuffer, 0, NordevexTools.playerPositionSize);
            _recordedPositions.Flush();

            //--Add it to the upload buffer
            if (_matchUploadStarted && (_uploadPositions != null))
            {
				_uploadPositions.Write(_tmpSerializeBuffer, 0, NordevexTools.playerPositionSize);
            }

            _recordedFramesCount[playerIndex]++;
        }
    }



    /// <summary>
    /// Set only in special debug mode; otherwise it stays null.
    /// </summary>
    string _specialReplayMetaFilePath;
    /// <summary>
    /// In special debug mode, rewrites the meta file after every frame with the current frame
    /// count. This keeps the three split files readable at any moment by the three-file
    /// constructor. Any error is logged and not rethrown.
    /// </summary>
    public void AfterAllInputsAddedForCurrentFrame()
    {
        if (GameplayController.DEBUG.saveSpecialReplay)
        {
            if (!string.IsNullOrEmpty(_specialReplayMetaFilePath))
            {
                int p0Index = _players[0].index;
                try
                {
                    using (FileStream s = new FileStream(_specialReplayMetaFilePath, FileMode.Create, FileAccess.Write))
                    {
                        _matchMeta.framesCount = _recordedFramesCount[p0Index];
                        WriteMatchReplayMeta(s);
                        s.Close();
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError(ex);
                }
            }
        }
    }
    /// <summary>
    /// Mirror of WriteAllInputsToStream for positions, using the first listed player's list length
    /// as the frame count.
    /// </summary>
    void WriteAllPositionsToStream(Stream s)
    {
        int playerCount = _players.Count;
        if (playerCount > 0)
        {
            int p0Index = _players[0].index;
            int framesCount = _positions[p0Index].Count;
            for (int i = 0; i < framesCount; i++)
            {
                for (int j = 0; j < playerCount; j++)
                {
                    int playerIndex = _players[j].index;

					NordevexTools.PlayerPositionToBytes(_positions[playerIndex][i], _tmpSerializeBuffer, 0);

					s.Write(_tmpSerializeBuffer, 0, NordevexTools.playerPositionSize);
                }
            }
        }
    }

    /// <summary>
    /// Round-relative lookup like GetFrameInputsForPlayer, but it throws while recording and
    /// returns a zero vector past the loaded frames.
    /// </summary>
    public Vector2 GetFramePositionForPlayer(int playerIndex, int frameIndex, int roundIndex = -1)
    {
        if(_recording) throw new InvalidOperationException("Can't read positions from replay!");
        
        var positions = _positions[playerIndex];
        if (roundIndex < 0) roundIndex = _currentRoundIndex;
        var round = _matchMeta.rounds[roundIndex];
        frameIndex += round.startFrame;
        if (frameIndex < positions.Count)
        {
            return positions[frameIndex];
        }
        else
        {
            return Vector2.zero;
        }
    }


    /// <summary>
    /// Stored in the match data only while recording, so it is written into the meta block and sent
    /// with the create-match request.
    /// </summary>
    public void SetRandoms(SyncedRandoms randoms)
    {
        if (!IsRecording) return;

        _matchMeta.syncedRandoms = randoms;
    }

    

    /// <summary>
    /// Returns the stored change for the exact player and frame, or a blank change for that pair
    /// that is not added to the list.
    /// </summary>
    public MatchReplayPlayerDataChange GetPlayerDataChange(int playerIndex, int frame)
    {
        for (int i = 0, q = _characterChanges.Count; i < q; i++)
        {
            MatchReplayPlayerDataChange change = _characterChanges[i];
            if (change.playerIndex == playerIndex && change.frame == frame)
                return change;
        }

        return new MatchReplayPlayerDataChange() { playerIndex = (byte)playerIndex, frame = frame };
    }

    /// <summary>
    /// Insert-or-replace keyed on frame and player index, so a second change for the same pair
    /// overwrites the first.
    /// </summary>
    public void SetPlayerDataChange(MatchReplayPlayerDataChange newChange)
    {
        if (!_recording)
        {
            Debug.LogError("Can't set player data change. Replay not recording!");
            return;
        }

        bool foundDataChange = false;
        for (int i = 0, q = _characterChanges.Count; i < q; i++)
        {
            MatchReplayPlayerDataChange change = _characterChanges[i];
            if (change.frame == newChange.frame && change.playerIndex == newChange.playerIndex)
            {
                _characterChanges[i] = newChange;
                foundDataChange = true;
                break;
            }
        }

        if (!foundDataChange)
            _characterChanges.Add(newChange);
    }

    /// <summary>
    /// Same length-prefixed layout as the meta block: an int prefix, a ushort count, then each
    /// change. It does not seek, so it writes right after the meta block. The reader accepts at
    /// most 500 changes.
    /// </summary>
    void WriteCharacterChanges(Stream s)
    {
        int streamOffset = BinarySerializable.INT_SIZE;
        ushort changesCount = (ushort)_characterChanges.Count;
        streamOffset += BinarySerializable.Write(changesCount, _tmpSerializeBuffer, streamOffset);

        for (int i = 0; i < changesCount; i++)
        {
            MatchReplayPlayerDataChange _playerchange = _characterChanges[i];
            streamOffset += _playerchange.WriteToBuffer(_tmpSerializeBuffer, streamOffset);
        }

        int headerSize = streamOffset - BinarySerializable.INT_SIZE;
        BinarySerializable.Write(headerSize, _tmpSerializeBuffer, 0);

        s.Write(_tmpSerializeBuffer, 0, streamOffset);
        s.Flush();
    }


    /// <summary>
    /// Continues from where ReadMatchReplayMeta stopped. The block length must be at least 2 so the
    /// count fits, and no larger than the scratch buffer.
    /// </summary>
    void ReadCharacterChanges(Stream s)
    {
        int bytesRead = s.Read(_tmpSerializeBuffer, 0, BinarySerializable.INT_SIZE);
        if (bytesRead < BinarySerializable.INT_SIZE)
            throw new IndexOutOfRangeException();

        int headerSize;
        BinarySerializable.Read(out headerSize, _tmpSerializeBuffer, 0);
        if (headerSize < 2 || headerSize > _tmpSerializeBuffer.Length)
            throw new IndexOutOfRangeException();

        bytesRead = s.Read(_tmpSerializeBuffer, 0, headerSize);
        if (bytesRead < headerSize)
            throw new IndexOutOfRangeException();

        int streamOffset = 0;

        ushort changesCount;
        streamOffset += BinarySerializable.Read(out changesCount, _tmpSerializeBuffer, streamOffset);
        if (changesCount > 500)
        {
            throw new Exception("Too many character changes!");
        }

        _characterChanges = new List<MatchReplayPlayerDataChange>(changesCount);
        for (int i = 0; i < changesCount; i++)
        {
            MatchReplayPlayerDataChange _playerCharChange = new MatchReplayPlayerDataChange();
            streamOffset += _playerCharChange.ReadFromBuffer(_tmpSerializeBuffer, streamOffset);

            _characterChanges.Add(_playerCharChange);
        }
    }

    /// <summary>
    /// Allocated on first use with room for twice the upload interval. For example, with
    /// uploadReplayInputsAfter at 300 and two players, the capacity is 1200 input records. Every
    /// call clears both streams.
    /// </summary>
    private void InitializeUploadStreams()
    {
        int uploadAfter = EntryPoint.PRELOADED_CONFIG.serverOptions.uploadReplayInputsAfter;
        if (_uploadInputs == null)
            _uploadInputs = new MemoryStream(2 * uploadAfter * _players.Count * NordevexTools.playerInputsSize);
        _uploadInputs.SetLength(0);

        if (_uploadPositions == null)
            _uploadPositions = new MemoryStream(2 * uploadAfter * _players.Count * NordevexTools.playerPositionSize);
        _uploadPositions.SetLength(0);
    }

    /// <summary>
    /// Needs recording, at least two players and an available server; otherwise the callback gets
    /// false. On success, the server's match id is stored and buffering starts. Frames recorded
    /// before that reply are never placed in the upload streams.
    /// </summary>
    public void StartUploading(string lobbyId, Action<bool, string> callback)
    {
        if (!_recording)
        {
            Debug.LogError("Not allowed to upload replay. Not recording!");
            callback.InvokeSafe(false, null);
            return;
        }
        if (_players.Count < 2)
        {
            Debug.LogError("Not allowed to upload replay. Need at least 2 players!");
            callback.InvokeSafe(false, null);
            return;
        }

        if (!BeldeTecApi.IsAvailable)
        {
            Debug.LogError("Can't upload replay. Brawlout server not available!");
            callback.InvokeSafe(false, null);
            return;
        }

        var request = new BeldeTecRequest("CreateMatchRequest");
        request.Add("meta", _matchMeta);
        request.Add("players", _players);
        request.AddString("lobby", lobbyId);
        request.Send(
            (response) =>
            {
                string matchId = response.GetString("matchId");
                SetMatchId(matchId);
                _matchUploadStarted = true;
                InitializeUploadStreams();
                callback.InvokeSafe(true, matchId);
            },
            (err) =>
            {
                callback.InvokeSafe(false, null);
            }
        );
    }

    /// <summary>
    /// Sends only the frames recorded since the last successful upload. For example, with 900
    /// recorded and 600 uploaded, a 300-frame chunk goes out as base64 along with the total "fT".
    /// The buffers are cleared right after sending, without waiting for the reply. A failed reply
    /// sets `_matchUploadFailed`, which stops further uploads.
    /// </summary>
    public void UploadInputs()
    {
        if (!_recording)
        {
            Debug.LogError("Not allowed to upload inputs. Not recording!");
            return;
        }

		if (_matchUploadStarted && !_matchUploadFailed && !_isUploadingInputs)
        {
            if (!BeldeTecApi.IsAvailable)
            {
                _matchUploadFailed = true;
                Debug.LogError("Can't upload inputs. Brawlout server not available!");
                return;
            }

            int p0Index = _players[0].index;
			int framesCount = _recordedFramesCount[p0Index];

			int framesToUpload = framesCount - _uploadedFramesCount;
			if (framesToUpload > 0)
            {
                string inputs = Convert.ToBase64String(_uploadInputs.GetBuffer(), 0, (int)_uploadInputs.Length);
                string positions = Convert.ToBase64String(_uploadPositions.GetBuffer(), 0, (int)_uploadPositions.Length);

                _isUploadingInputs = true;
				var request = new BeldeTecRequest("UploadMatchInputsRequest");
				request.Add ("mId", _matchMeta.matchId);
				request.Add ("inputs", new OnlineFrameInputs() { frames = framesToUpload, inputs = inputs, positions = positions });
				request.Add ("fT", framesCount);
                request.Add("fin", Convert.ToInt32(_matchMeta.gameFinished));

                int playersCount = _players.Count;
                PlayerStats[] playerStats = new PlayerStats[playersCount];
                for(int i=0; i<playersCount; i++)
                {
                    // Stats are taken from CharacterControllers by list position i, not by slot
                    // index.
                    playerStats[i] = GameplayController.Instance.CharacterControllers[i].statistics.playerStats;
                }
                request.Add("stats", playerStats);

				request.Send (
					(res) =>
					{
						_uploadedFramesCount += framesToUpload;
						_isUploadingInputs = false;
					},
					(err) =>
					{
						_matchUploadFailed = true;
						_isUploadingInputs = false;
					});
                InitializeUploadStreams();
            }
        }
    }

    /// <summary>
    /// Fetches metadata, players, stats and every input chunk so far in one request. The stored
    /// date becomes the download time in UTC. The player list is rejected if it has more than four
    /// entries, a null entry or an index of 4 or above. Stats are applied only when their count
    /// matches the player count.
    /// </summary>
    public void DownloadReplay(Action<bool> callback)
    {
        if (_recording)
        {
            Debug.LogError("Can't download a recording replay!");
            callback.InvokeSafe(false);
            return;
        }

        if (string.IsNullOrEmpty(_matchMeta.matchId))
        {
            Debug.LogError("Can't download replay. Provide matchId!");
            callback.InvokeSafe(false);
            return;
        }

		string matchId = _matchMeta.matchId;
		var request = new BeldeTecRequest("GetMatchRequest");
		request.AddString("mId", matchId);
		request.Send(
			(res) =>
			{
				_matchMeta = JsonConvert.DeserializeObject<MatchReplayData>(res.GetAsString("meta"));
				_matchMeta.matchId = matchId;
				_matchMeta.dateTime = DateTime.UtcNow.ToBinary();

				_players = JsonConvert.DeserializeObject<List<MatchReplayPlayer>>(res.GetAsString("players"));
                if (_players == null || _players.Count > 4 || _players.Any(p => p == null || p.index >= 4))
                {
                    Debug.LogError("Can't download replay. Invalid players data!");
                    _players = new List<MatchReplayPlayer>();
                    callback.InvokeSafe(false);
                    return;
                }
                var playerStats = JsonConvert.DeserializeObject<List<PlayerStats>>(res.GetAsString("stats"));
                if(playerStats != null && playerStats.Count == _players.Count)
                {
                    for(int i=0, q=_players.Count; i<q; i++)
                    {
                        var player = _players[i];
                        player.stats = playerStats[i];
                        _players[i] = player;
                    }
                }

                _metaLoaded = true;
				_isLiveMatch = res.ContainsKey("live");
				var inputs = JsonConvert.DeserializeObject<List<OnlineFrameInputs>>(res.GetAsString("inputs"));
				_downloadedInputChunks = inputs.Count;

				LoadOnlineInputs(inputs);
				callback.InvokeSafe(true);
			},
			(err) =>
			{
				callback.InvokeSafe(false);
			}, 90f);
    }

    /// <summary>
    /// Polls a live match for chunks newer than `_downloadedInputChunks`. A call made while a
    /// request is in flight returns without invoking the callback. On success, each chunk's frames
    /// are added to framesCount and appended, and the callback receives (true, still live).
    /// </summary>
    public void DownloadReplayInputs(Action<bool, bool> callback)
    {
        if (_isDownloadingInputs) return;

        if (_recording)
        {
            Debug.LogError("Can't download a recording replay!");
            callback.InvokeSafe(false, false);
            return;
        }

        if (string.IsNullOrEmpty(_matchMeta.matchId))
        {
            Debug.LogError("Can't download inputs. Provide matchId!");
            callback.InvokeSafe(false, false);
            return;
        }

        if (!_isLiveMatch)
        {
            Debug.LogError("Can't download inputs. Not a live match!");
            callback.InvokeSafe(false, false);
            return;
        }

		var request = new BeldeTecRequest("GetMatchInputsRequest");
		request.AddString("mId", _matchMeta.matchId).Add("dChk", _downloadedInputChunks);
		_isDownloadingInputs = true;
		request.Send (
			(res) =>
			{
				_isDownloadingInputs = false;

				bool isLive = res.ContainsKey("live");
				var inputs = JsonConvert.DeserializeObject<List<OnlineFrameInputs> >(res.GetAsString("inputs"));
				_downloadedInputChunks += inputs.Count;
				for (int i = 0, q = inputs.Count; i < q; i++)
					_matchMeta.framesCount += inputs[i].frames;
				
				AddOnlineInputs(inputs);
				callback.InvokeSafe(true, isLive);
			},
			(err) =>
			{
				_isDownloadingInputs = false;
				callback.InvokeSafe(false, false);
			});
    }



    /// <summary>
    /// Creates fresh, uncapacitated lists for all four slots, because the total frame count is not
    /// known ahead, then appends the first chunks.
    /// </summary>
    private void LoadOnlineInputs(List<OnlineFrameInputs> inputs)
    {
        int _playersCount = _players.Count;
        if (_playersCount > 0)
        {
            //Create the input lists
            _inputs = new List<InputEvents[]>[4];
            _positions = new List<Vector2>[4];
            for (int i = 0; i < 4; i++)
            {
                _inputs[i] = new List<InputEvents[]>();
                _positions[i] = new List<Vector2>();
            }

            AddOnlineInputs(inputs);
        }
    }

    private void AddOnlineInputs(List<OnlineFrameInputs> inputs)
    {
        int _playersCount = _players.Count;
        if (_playersCount > 0)
        {
            for (int i = 0, q = inputs.Count; i < q; i++)
                LoadOnlineFrameInputs(inputs[i]);
        }
    }
    /// <summary>
    /// Each chunk carries two base64 blobs covering the same number of frames, one for inputs and
    /// one for positions, in the same frame-major layout as the file.
    /// </summary>
    private void LoadOnlineFrameInputs(OnlineFrameInputs inputs)
    {
        using(MemoryStream m = new MemoryStream(Convert.FromBase64String(inputs.inputs)))
        {
            ReadMatchReplayInputs(m, inputs.frames);
            m.Close();
        }
        using(MemoryStream m = new MemoryStream(Convert.FromBase64String(inputs.positions)))
        {
            ReadPositions(m, inputs.frames);
            m.Close();
        }
    }

    /// <summary>
    /// Only while recording, and an empty id never overwrites the current one.
    /// </summary>
    public void SetMatchId(string matchId)
    {
        if(_recording && !string.IsNullOrEmpty(matchId))
            _matchMeta.matchId = matchId;
    }

    /// <summary>
    /// Shared cache streams are only detached so the next recording can reuse them. Only the debug
    /// file streams are closed.
    /// </summary>
    public void Dispose()
    {
        if (_recordedInputs == _inputsStreamCache) _recordedInputs = null;
        else if(_recordedInputs!=null)_recordedInputs.Close();

        if (_recordedPositions == _positionsStreamCache) _recordedPositions = null;
        else if(_recordedPositions!=null)_recordedPositions.Close();
    }

    public void StartGameplay()
    {
        CheckIfRoundsAreCorrect();
    }
    /// <summary>
    /// Matches without a rounds array get one round. If the first round has no frame count, it
    /// takes the match total and finished flag, so round-relative lookups cover the whole match.
    /// </summary>
    void CheckIfRoundsAreCorrect()
    {
        if (_matchMeta != null)
        {
            if (_matchMeta.rounds == null || _matchMeta.rounds.Length == 0)
                _matchMeta.rounds = new MatchReplayRound[1] { new MatchReplayRound() };

            var round = _matchMeta.rounds[0];
            if (round.framesCount == 0)
            {
                round.framesCount = _matchMeta.framesCount;
                round.finished = _matchMeta.gameFinished;
            }
        }
    }

    /// <summary>
    /// Sums hit counts across all players.
    /// </summary>
    public int GetTotalHitCount()
    {
        int total = 0;
        for (int i = 0, q = _players.Count; i < q; i++)
        {
            total += _players[i].stats.totalHitCount;
        }
        return total;
    }
    /// <summary>
    /// Starts from 0, so it never returns a negative value, and returns 0 when there are no
    /// players.
    /// </summary>
    public float GetMaxAccuracy()
    {
        float accuracy = 0;
        for (int i = 0, q = _players.Count; i < q; i++)
        {
            float playerAcc = _players[i].stats.GetAccuracy();
            if (playerAcc > accuracy) accuracy = playerAcc;
        }
        return accuracy;
    }
    /// <summary>
    /// Highest game score, with 0 as the floor even if every player's score is negative.
    /// </summary>
    public int GetMaxGameScore()
    {
        int gs = 0;
        for (int i = 0, q = _players.Count; i < q; i++)
        {
            int playerGs = _players[i].stats.gameScore;
            if (playerGs > gs) gs = playerGs;
        }
        return gs;
    }
}
