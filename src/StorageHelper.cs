/*
 * Runs file reads and writes on one background thread, fed by a first-in-first-out linked list of
 * storage actions. Any thread may enqueue an operation. A pending operation with the same
 * non-empty name blocks a new one, and queued writes start at least WRITE_INTERVAL seconds apart.
 * On the main thread, Update wakes the worker when work was added and runs the completion
 * callbacks the worker handed back. List nodes are recycled through a pool guarded by the list's
 * lock. Static helpers read, list and delete files under the cached persistent and streaming asset
 * roots.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Threading;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Diagnostics;

using Debug = UnityEngine.Debug;
using Path = System.IO.Path;

public class StorageHelper : Singleton<StorageHelper>{

	/// <summary>
	/// Cached in Awake so the storage thread can build paths without calling Unity's Application
	/// API off the main thread.
	/// </summary>
	public string PersistentDataPath{ get; private set;}
	public string StreamingAssertPath{ get; private set;}

	public enum PathType{
		PersistentDataPath,
		StreamingAssetsPath
	}

	// the thread runing the load/save operations
	Thread saveLoadThread = null;

	// storage resource access operations
	LinkedList<StorageAction> storageOperations;

	public enum StorageOperationType{
		Read,
		Write
	}


	// param for thread timing
	float lastWriteAt = 0f;
	/// <summary>
	/// Update copies Time.realtimeSinceStartup here each frame, because the worker thread cannot
	/// read Unity time itself.
	/// </summary>
	float lastRealTimeSinceStartup = 0f;
	/// <summary>
	/// Minimum seconds between the starts of two queued writes.
	/// </summary>
	const float WRITE_INTERVAL = 1.875f;

	const int STORAGE_NODE_CACHE_COUNT = 100;


	// main thread operations that are expected to be run once a file operation has completed
	Queue<LinkedListNode<StorageAction>> nodeCache;
	/// <summary>
	/// Filled by the worker under its own lock and emptied only by Update, so completion callbacks
	/// run on the main thread.
	/// </summary>
	Queue<Action> onOperationEndedCallbacks;
	/// <summary>
	/// Set when an operation is queued and cleared by Update after pulsing. A worker blocked in
	/// Wait therefore starts new work no earlier than the next frame.
	/// </summary>
	bool newStorageOperationAdded = false;


	// data about the storage operation
	public class StorageAction{
		public string operationName;
		public StorageOperationType operationType;
		public Action operationAction;
		public Action onOperationCompleted;
	}

	/// <summary>
	/// Becomes true when a write is queued; the worker recomputes it after each operation from the
	/// writes still pending.
	/// </summary>
	public bool WritingOperationPresent{ get; private set;}

	protected override void Awake ()
	{
		base.Awake();
		storageOperations = new LinkedList<StorageAction> ();
		nodeCache = new Queue<LinkedListNode<StorageHelper.StorageAction>> (STORAGE_NODE_CACHE_COUNT);
		onOperationEndedCallbacks = new Queue<Action> (STORAGE_NODE_CACHE_COUNT);
		PersistentDataPath = Application.persistentDataPath;
		StreamingAssertPath = Application.streamingAssetsPath;

		// Pre-fills the pool with 100 nodes so early enqueues reuse nodes instead of allocating.
		for (int i = 0; i < STORAGE_NODE_CACHE_COUNT; i++) {
			nodeCache.Enqueue (new LinkedListNode<StorageAction> (new StorageAction ()));
		}

		// start the storage thread
		saveLoadThread = new Thread (ThreadedStorageOperations){Name = "Storage Saver Thread"};
		saveLoadThread.Start ();
	}
		
	void Update ()
	{
		lastRealTimeSinceStartup = Time.realtimeSinceStartup;

		// execute the delegates here
		while (onOperationEndedCallbacks.Count > 0) {
			Action action = null;
			lock (onOperationEndedCallbacks) {
				action = onOperationEndedCallbacks.Dequeue ();
			}
			// Each callback is isolated, so one that throws is logged and the rest still run.
			try {
				action.InvokeSafe();
			} catch (Exception ex) {
				Debug.LogError ("error executing post save action: " + ex.Message + " trace: " + ex.StackTrace);
			}
		}


		// see if there are any added operations
		if (newStorageOperationAdded) {
			lock (storageOperations) {
				// Wakes the worker if it is blocked in Monitor.Wait on the same object.
				Monitor.Pulse (storageOperations);
				newStorageOperationAdded = false;
			}
		}

	}

	// an LL node that contains a storage action, accepts null name if it ignores duplication checks
	LinkedListNode<StorageAction> GetLLNode(string operationLabel, Action action, Action onActionCompleted, StorageOperationType soType){
		// Called only from AddStorageOperation while it holds the list lock, which ReturnLLNode
		// also takes for the pool. A reused node has every field overwritten. When the pool is
		// empty a new node is made and is returned later too, so the pool can grow past 100.
		LinkedListNode<StorageAction> node = null;
		if (nodeCache.Count > 0) {
			node = nodeCache.Dequeue ();
			node.Value.operationName = operationLabel;
			node.Value.operationAction = action;
			node.Value.onOperationCompleted = onActionCompleted;
			node.Value.operationType = soType;
		} else {
			node = new LinkedListNode<StorageAction> (new StorageAction () {
				operationAction = action,
				operationName = operationLabel,
				onOperationCompleted = onActionCompleted,
				operationType = soType
			});
		}
		return node;
	}

	// the storage thread returns this node to the cache
	void ReturnLLNode(LinkedListNode<StorageAction> llNode){
		// The node was detached by RemoveFirst, which LinkedList requires before AddLast can take
		// it again.
		lock (storageOperations) {
			nodeCache.Enqueue (llNode);
		}
	}

	/// <summary>
	/// Adds a storage operation
	/// </summary>
	/// <param name="action">Action.</param>
	/// <param name="opType">Operation type.</param>
	/// <param name="operationName">Operation name.</param>
	/// <param name="onActionCompletedCallback">On action completed callback. this is run on the unity_main_thread</param>
	public void AddStorageOperation(Action action, StorageOperationType opType, string operationName = null, Action onActionCompletedCallback = null){
		// make sure we don't have a double storage operation of the same name
		lock (storageOperations) {
			// A request whose name matches a pending operation is dropped, callback included; null
			// or empty names never match, so unnamed operations always queue. An operation stays
			// pending until the worker removes it, which for a write happens after its throttle
			// sleep.
			if (!StorageOperationTypePresent (operationName)) {
				LinkedListNode<StorageAction> node = GetLLNode (operationName, action, onActionCompletedCallback, opType);
				storageOperations.AddLast (node);
				if (opType == StorageOperationType.Write) {
					WritingOperationPresent = true;
				}
				newStorageOperationAdded = true;
			}
		}
	}

	[Conditional("DEBUG_STORAGE")]
	public static void LOG(object message, bool error = false){
		if (error) {
			Debug.LogError ("[Storage]: " + message);
			return;
		}
		PlatformHelper.LOG ("[Storage]: " + message);
	}


	// check if a write operation for the same file already exists
	bool StorageOperationTypePresent(string operationName){
		// Linear scan of the queue. The lock is re-entrant, so AddStorageOperation can call this
		// while already holding it.
		lock (storageOperations) {
			if (!string.IsNullOrEmpty (operationName)) {
			
				// check to see if the file exists in the pending list
				LinkedListNode<StorageAction> currentNode = storageOperations.First;
				while (currentNode != null) {
					LinkedListNode<StorageAction> nextNode = currentNode.Next;

					// this operation exists
					if (currentNode.Value.operationName == operationName) {
						return true;
					}

					currentNode = nextNode;
				}
			}
			return false;
		}

	}

	// threaded storage operations checker and executer
	void ThreadedStorageOperations() {
		while (true) {
			try {

				LinkedListNode<StorageAction> node = null;
				// Peeks without removing, so the entry keeps blocking same-named requests during
				// the write throttle below.
				lock (storageOperations) {
					if (storageOperations.First != null) {
						node = storageOperations.First;
					}
				}

				if (node != null) {

					StorageAction storageAction = node.Value;

					// sleep if we haven't waited for the write interval
					if (storageAction.operationType == StorageOperationType.Write) {
						// Example: last write at 10.0 s and the copied clock at 11.0 s gives a
						// sleep of ceil(0.875 * 1000) = 875 ms. lastWriteAt starts at 0, so a
						// write queued in the first 1.875 s also waits.
						if (lastRealTimeSinceStartup - lastWriteAt < WRITE_INTERVAL) {
							Thread.Sleep (Mathf.CeilToInt ((WRITE_INTERVAL - (lastRealTimeSinceStartup - lastWriteAt)) * 1000));
						}
						lastWriteAt = lastRealTimeSinceStartup;
					}

					// remove the node
					lock (storageOperations) {
						// Removes exactly the peeked node, because only this thread removes
						// entries and new ones are only appended.
						storageOperations.RemoveFirst ();
					}

					// execute the action
					storageAction.operationAction.InvokeSafe ();

					// clean up
					if (storageAction.onOperationCompleted != null) {
						lock (onOperationEndedCallbacks) {
							onOperationEndedCallbacks.Enqueue (storageAction.onOperationCompleted);
						}
					}

					// return the node
					ReturnLLNode (node);
				}
				// Recomputed from what is still queued; the write that just finished no longer
				// counts.
				WritingOperationPresent = IsWriteOperationPresent();

			}catch(Exception ex){
				Debug.LogError ("Storage Thread Error: " + ex.Message + " trace: " + ex.StackTrace);
			}

			// see if there are any added operations
			lock (storageOperations) {
				if (storageOperations.First == null) {
					Monitor.Wait (storageOperations);
				}
			}
		}
	}

	// helper callback used when loading a file async
	class State{
		/// <summary>
		/// Carries the open stream, its buffer and the caller's callback from ReadFileAsync to
		/// EndReadFileCallback.
		/// </summary>
		private FileStream fs;
		private byte[] buffer;
		private Action<byte[], string> onComplete;
		public State(FileStream fs, byte[] buffer, Action<byte[], string> onComplete){
			this.fs = fs;
			this.buffer = buffer;
			this.onComplete = onComplete;
		}

		public FileStream FStream{ get { return fs; } }
		public byte[] Buffer{ get { return buffer; } }
		public Action<byte[], string> OnComplete{ get { return onComplete; } }
	}

	// check if there are any write operations in the list
	bool IsWriteOperationPresent(){
		lock (storageOperations) {
			// check to see if the file exists in the pending list
			LinkedListNode<StorageAction> currentNode = storageOperations.First;
			while (currentNode != null) {
				LinkedListNode<StorageAction> nextNode = currentNode.Next;

				if (currentNode.Value.operationType == StorageOperationType.Write) {
					return true;
				}

				currentNode = nextNode;
			}
			return false;
		}
	}

	// adding this as a safety measure if were force closing the app
	void OnApplicationQuit(){
		// Asks MenuSelections to save all data as the application quits.
		Singleton<MenuSelections>.Instance.SaveAllData (false);
	}

	/// <summary>
	/// Synchronous: resolves the name against the root chosen by pathType and returns null when the
	/// file is missing. Otherwise it reads the whole file into an array sized from the stream
	/// length. pUserId and saveType are not used here.
	/// </summary>
	public static byte[] ReadFile(int pUserId, string filePath, PathType pathType, SaveType saveType){
		switch (pathType) {
		case PathType.PersistentDataPath:
			filePath = Path.Combine (Singleton<StorageHelper>.Instance.PersistentDataPath, filePath);
			break;
		case PathType.StreamingAssetsPath:
			filePath = Path.Combine (Singleton<StorageHelper>.Instance.StreamingAssertPath, filePath);
			break;
		}

		if (File.Exists (filePath)) {
			// cache the data
			byte[] data = null;
			using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read)) {
				data = new byte[fs.Length];
				fs.Read (data, 0, (int)fs.Length);
			}
			return data;
		} 
		return null;
	}

	/// <summary>
	/// Returns at once. For a missing file the callback runs immediately on the caller's thread
	/// with an error message. Otherwise it runs from EndReadFileCallback, not through the Update
	/// queue.
	/// </summary>
	public static void ReadFileAsync(string filePath, PathType pathType, Action<byte[], string> callback){
		switch (pathType) {
		case PathType.PersistentDataPath:
			filePath = Path.Combine (Singleton<StorageHelper>.Instance.PersistentDataPath, filePath);
			break;
		case PathType.StreamingAssetsPath:
			filePath = Path.Combine (Singleton<StorageHelper>.Instance.StreamingAssertPath, filePath);
			break;
		}

		if (File.Exists (filePath)) {
			// cache the data
			FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
			var buffer = new byte[fs.Length];
			fs.BeginRead (buffer, 0, (int)fs.Length, EndReadFileCallback, new State(fs, buffer, callback));
		} else {
			// invoke the callback
			callback.Invoke(null, "File " + filePath + " doesn't exist!");
		}
	}

	/// <summary>
	/// Takes a full path, unlike the other helpers, which resolve against the cached roots.
	/// </summary>
	public static void DeleteFile(string path){
		File.Delete(path);
	}

	#region WRITE

	/// <summary>
	/// forceSaveNow writes at once on the calling thread with no out-of-memory cleanup. Otherwise
	/// an unnamed write is queued; it never collides with other pending operations and may free old
	/// replays on out-of-memory.
	/// </summary>
	public void SaveReplay(int pUserId, string fileName, byte[] data, long size, bool forceSaveNow){
		if (forceSaveNow) {
			WriteFileActualWin (pUserId, fileName, data, size, MatchReplay.REPLAY_FOLDER, false);
		} else {
			AddStorageOperation (() => {
				WriteFileActualWin (pUserId, fileName, data, size, MatchReplay.REPLAY_FOLDER, true);
			}, StorageOperationType.Write);
		}
	}


	// general save/load event
	public void WriteFile(int pUserId, string fileName, byte[] data, long size, string folder, string operationName, SaveType saveType){
		// Queued under operationName, so a second call with the same name while one is pending is
		// dropped along with its data.
		AddStorageOperation (()=>{
			WriteFileActual(pUserId, fileName, data, size, folder, saveType);
		}, StorageOperationType.Write, operationName);
	}

	/// <summary>
	/// Writes at once on the calling thread; saveType is not used on this path.
	/// </summary>
	public void WriteFileActual(int pUserId, string fileName, byte[] data, long size, string folder, SaveType saveType){
		WriteFileActualWin (pUserId, fileName, data, size, folder);
	}

	#endregion

	void WriteFileActualWin(int pUserId, string fileName, byte[] data, long size, string folder, bool handleOutOfMemory = false){
		// A null folder writes to the persistent root; otherwise the folder is created first if
		// missing.
		string path = Path.Combine (Singleton<StorageHelper>.Instance.PersistentDataPath, fileName);
		if (folder != null) {
			// create folder if it doesn't exist
			string folderPath = Path.Combine (Singleton<StorageHelper>.Instance.PersistentDataPath, folder);
			if(!Directory.Exists (folderPath))
				Directory.CreateDirectory (folderPath);
			path = Path.Combine (folderPath, fileName);
		}

		// Up to 100 attempts, but only OutOfMemoryException leads to another try; any other
		// exception leaves the method to the caller.
		int retryCount = 100;
		bool successfullSave = false;
		while (!successfullSave && retryCount > 0) {
			retryCount--;
			try {
				using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
				{
					fs.Write(data, 0, (int)size);
					fs.Close();
					successfullSave = true;
				}
			} catch(OutOfMemoryException){
				// Without handleOutOfMemory the write is abandoned at the first out-of-memory
				// error.
				if (!handleOutOfMemory) {
					return;
				}

				try {
					// Deletes files oldest first until the freed total exceeds size. The check
					// comes before each delete, so with size 500 and files of 200, 200 and 300
					// bytes, all three go (200, 400, then 700).
					var files = new DirectoryInfo(Path.Combine(Singleton<StorageHelper>.Instance.PersistentDataPath, folder)).GetFiles().OrderBy(fi => fi.CreationTime);
					long oldFileSize = 0L;
					foreach (var f in files) {
						if (oldFileSize > size)
							break;
						oldFileSize += f.Length;
						f.Delete ();
					}
				} catch(Exception ex2){
					Debug.LogError ("error deleting file: " + ex2.Message);
				}
			}
		}
		if (retryCount < 0) {
			Debug.LogError ("error saving replay, retry count exceeded");
		}
	}

	public static string[] GetFilesInFolder(string folder){
		// Returns full file paths, or null rather than an empty array when the folder is missing.
		string path = Path.Combine (Singleton<StorageHelper>.Instance.PersistentDataPath, folder);
		if (Directory.Exists (path)) {
			return Directory.GetFiles(path);
		}
		return null;
	}

	public static bool DirectoryExists(string folder){
		string path = Path.Combine (Singleton<StorageHelper>.Instance.PersistentDataPath, folder);
		return Directory.Exists(path);
	}

	static void EndReadFileCallback(System.IAsyncResult asyncResult){
		State stateObj = (State)asyncResult.AsyncState;
		byte[] data = null;
		string exMessage = null;
		try{
			if (stateObj.FStream != null) {
				int bytesRead = stateObj.FStream.EndRead (asyncResult);
				stateObj.FStream.Close ();

				// A short read sets an error message but still hands over the buffer, so the
				// callback can get data together with a message.
				if (bytesRead != stateObj.Buffer.Length) {
					exMessage = "Error reading file async!";
				}
				data = stateObj.Buffer;
			}
		}catch(Exception ex){
			exMessage = ex.Message;
		}
		finally{
			// Runs the callback even when EndRead or Close threw, with null data in that case.
			stateObj.OnComplete (data, exMessage);
		}
	}
}
