/*
 * Runs queued work as Unity coroutines on one persistent manager object, split into levels that
 * each own a TaskManager pool. Static Add calls create the manager on demand, wrap the level into
 * range, lazily create that level's pool and enqueue the task with an optional owner callback.
 * Each pool sizes its worker coroutines from the queue length, and each worker runs one task at a
 * time. Normal queues are emptied when MainController announces a scene load. Disabling the
 * manager empties both kinds of queue and stops the workers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Yieldable task manager.
/// Manage same level tasks and their owners.
/// 
/// Task Levels:
/// Tasks can be added in different levels.
/// Each task level would have its own task queue and work thread group.
/// 
/// Immortal Task:
/// These tasks are meant to run even if a scene is switched. 
/// The blocking tasks could be used with eg. loading screen and proceed to load the scene after the task has been executed.
/// Immortal tasks should be used with caution as in they should only be for cached tasks that in the case of a broken tasks it won't block the main thread for some unaccepted amount of time.
/// Notice that the threads of immortal tasks would only be killed and destroyed when the manager is disabled.
/// </summary>

public sealed class YieldableTaskManager : MonoBehaviour
{
	#region Public
	public const string			kDefaultTaskName				= null;
	
	public const int			kTaskLevelMin					= 0;
	public const int			kTaskLevelMax					= 32;
	public const int			kTotalThreadMin					= 256;
	public const int			kPerLevelThreadMin				= 8;
	public const int			kTotalThreadMax					= 2048;
	public const int			kPerLevelThreadMax				= 64;

	#region Manager Params
	/// <summary>
	/// This value is the length of the normal level array, read once in Internal_Initialize. Any
	/// requested level is wrapped modulo this count.
	/// </summary>
	[Header("- Setup")]
	[Header("Yieldable Task Manager")]
	public int numberOfTaskLevels								= 32;
	
	/// <summary>
	/// Applied to a level's TaskManager only when that level is first created, so later edits do
	/// not reach existing levels.
	/// </summary>
	public int minNumberOfThreadsPerTaskLevel					= 8;
	public int maxNumberOfThreadsPerTaskLevel					= 64;
	
	public int numberOfImmortalTaskLevels						= 32;
	
	public int minNumberOfThreadsPerImmortalTaskLevel			= 8;
	public int maxNumberOfThreadsPerImmortalTaskLevel			= 64;
	#endregion
	#endregion
	#region Private
	const string				kDefaultYTMObjectName			= "__YieldableTaskManager";
	
	/// <summary>
	/// Singleton instance, set by the first OnEnable and cleared in OnDisable. Every TaskManager
	/// starts its coroutines and reports its stats through it.
	/// </summary>
	static YieldableTaskManager	manager							= null;
	/// <summary>
	/// Set during OnDisable and left set until another instance enables, so static calls made after
	/// teardown return false instead of spawning a replacement.
	/// </summary>
	static bool					s_destroying					= false;
	
	#region Manager Operations
	int							totalAddedTasks					= 0;
	int							totalDequeuedTasks				= 0;
	int							totalCleanedTasks				= 0;
	int							totalExecutingTasks				= 0;
	int							totalExecutedTasks				= 0;
	#endregion
	
	#region Task Management
	/// <summary>
	/// Indexed by level and filled lazily, so a null slot is a level that never received a task.
	/// </summary>
	TaskManager[]				taskManagers					= null;
	int							currentHighestTaskLevel			= 0;
	
	TaskManager[]				immortalTaskManagers			= null;
	int							currentHighestImmortalTaskLevel	= 0;
	#endregion
	
	System.Action				onWillLoadSceneDelegate			= null;
	#endregion
	#region Public
	#region Task Meta
	public enum TaskState
	{
		Started						= 0,
		Ended,
		Cancelled
	}
	
	/// <summary>
	/// Called with Started before a task runs, with Ended after it finishes, or with Cancelled if
	/// the task is dropped from the queue without running.
	/// </summary>
	public delegate void ITaskOwner(object task, TaskState report);
	#endregion
	#region Preload Methods
	/// <summary>
	/// Adding the component through the GameObject constructor normally runs OnEnable, which sets
	/// manager. If it has not, OnEnable is called directly, and a manager that is still null
	/// throws.
	/// </summary>
	static bool hasManager()
	{
		// spawn the manager Game Object if it does not exist
		// otherwise this is just an overhead from multiple checks
		
		if (manager == null && !s_destroying)
		{
			GameObject 			gameObj				= new GameObject(kDefaultYTMObjectName, typeof(YieldableTaskManager));
			DontDestroyOnLoad(gameObj);
			
			// we'll count on the enable callback to set this
			if (manager == null)
			{
				YieldableTaskManager	ytm			= gameObj.GetComponent<YieldableTaskManager>(); // eg. immediately load YieldableTaskManager as if it was loaded already
				ytm.OnEnable(); // hopefully immediately load
				if (manager == null)
				{
					throw new System.NullReferenceException("Failed to spawn YieldableTaskManager");
				}
			}
		}
		
		return manager != null;
	}
	
	public static bool Preload()
	{
		return hasManager();
	}
	#endregion
	#region I/O
	public static bool AddImmortalTask(object task)
	{
		return AddImmortalTask(-1, task, null);
	}
	
	public static bool AddImmortalTask(int level, object task)
	{
		return AddImmortalTask(level, task, null);
	}
	
	public static bool AddImmortalTask(object task, ITaskOwner owner)
	{
		return AddImmortalTask(-1, task, owner);
	}
	
	public static bool AddImmortalTask(int level, object task, ITaskOwner owner)
	{
		return AddImmortalTask(level, task, owner, null);
	}

	/// <summary>
	/// Returns false with a warning only when no manager can be had. Otherwise it returns the
	/// level's addTask result, which is true.
	/// </summary>
	public static bool AddImmortalTask(int level, object task, ITaskOwner owner, string name)
	{
		if (hasManager())
		{
			return manager.addImmortalTask(level, task, owner, name);
		}
		else
		{
			Debug.LogWarning(string.Format("{0}: could not add immortal tasks at this time.", typeof(YieldableTaskManager).Name));
		}
		
		return false;
	}
	
	public static bool AddTask(object task)
	{
		return AddTask(-1, task, null);
	}
	
	public static bool AddTask(int level, object task)
	{
		return AddTask(level, task, null);
	}
	
	public static bool AddTask(object task, ITaskOwner owner)
	{
		return AddTask(-1, task, owner);
	}
	
	public static bool AddTask(int level, object task, ITaskOwner owner)
	{
		return AddTask(level, task, owner, null);
	}
	
	public static bool AddTask(int level, object task, ITaskOwner owner, string name)
	{
		if (hasManager())
		{
			return manager.addTask(level, task, owner, name);
		}
		else
		{
			Debug.LogWarning(string.Format("{0}: could not add tasks at this time.", typeof(YieldableTaskManager).Name));
		}
		
		return false;
	}
	#endregion
	#region Cancelation
	/// <summary>
	/// Only queued tasks are dropped and reported as Cancelled; tasks a worker has already started
	/// keep running.
	/// </summary>
	public static void CancelAllPendingTasks()
	{
		CancelPendingTasks();
		CancelImmortalPendingTasks();
	}
	
	public static void CancelPendingTasks()
	{
		if (hasManager())
		{
			manager.cleanupPendingTasks();
		}
		else
		{
			Debug.LogError(string.Format("{0}: cannot cleanup taks at this time", typeof(YieldableTaskManager).Name));
		}
	}
	
	public static void CancelImmortalPendingTasks()
	{
		if (hasManager())
		{
			manager.cleanupImmortalPendingTasks();
		}
		else
		{
			Debug.LogError(string.Format("{0}: cannot cleanup immortal taks at this time", typeof(YieldableTaskManager).Name));
		}
	}
	#endregion
	#endregion
	#region Private
	#region Event Handlers
	/// <summary>
	/// The arrays are sized from the inspector values at enable time. Removing the delegate before
	/// adding it keeps a repeated initialize from subscribing OnWillLoadScene twice.
	/// </summary>
	void Internal_Initialize()
	{
		taskManagers			= new TaskManager[numberOfTaskLevels];
		currentHighestTaskLevel	= 0;
		
		immortalTaskManagers			= new TaskManager[numberOfImmortalTaskLevels];
		currentHighestImmortalTaskLevel	= 0;
		
		onWillLoadSceneDelegate	= new System.Action(this.OnWillLoadScene);
		
		MainController.onWillLoadScene -= onWillLoadSceneDelegate;
		MainController.onWillLoadScene += onWillLoadSceneDelegate;
	}
	
	void OnWillLoadScene()
	{
		cleanupPendingTasks();
	}
	
	/// <summary>
	/// Unsubscribes first. Then, for each kind of level, it cancels the queued tasks and notifies
	/// their owners before stopping the worker coroutines.
	/// </summary>
	void Internal_Deinitialize()
	{
		MainController.onWillLoadScene -= onWillLoadSceneDelegate;
		onWillLoadSceneDelegate	= null;
		
		// normal tasks
		cleanupPendingTasks();
		killAllThreads(ref taskManagers);
		
		// immortal tasks
		cleanupImmortalPendingTasks();
		killAllThreads(ref immortalTaskManagers);
	}
	#endregion
	#region Task Management Helpers
	static
	TaskManager __createTaskManagerAtLevel(ref TaskManager[] taskManagers, ref int currentTaskLevel, int taskLevel)
	{
		// it has to be null as it's going to be overriden
		TaskManager	taskManager			= new TaskManager(taskLevel);
		
		// store it
		taskManagers[taskLevel]			= taskManager;
		
		// keep track of highest used level
		if (taskLevel > currentTaskLevel)
		{
			currentTaskLevel			= taskLevel;
		}
		
		return taskManager;
	}
	
	/// <summary>
	/// Creates the pool when the slot is empty or holds a pool whose taskLevel differs. Setting
	/// MinThreads first matters: with the defaults, MinThreads = 8 immediately starts 8 workers on
	/// an empty queue, and MaxThreads = 64 then only raises the ceiling.
	/// </summary>
	static
	TaskManager getTaskManagerAtLevel(ref TaskManager[] taskManagers, ref int currentTaskLevel, int taskLevel, int minThreads, int maxThreads)
	{
		TaskManager taskManager			= taskManagers[taskLevel];
		
		if (taskManager == null)
		{
			taskManager					= __createTaskManagerAtLevel(ref taskManagers, ref currentTaskLevel, taskLevel);
			taskManager.MinThreads		= minThreads;
			taskManager.MaxThreads		= maxThreads;
		}
		else
		{
			if (taskManager.taskLevel != taskLevel)
			{
				Debug.LogError("taskManager at level: " + taskLevel + " was != null but not initialized.");
				
				taskManager				= __createTaskManagerAtLevel(ref taskManagers, ref currentTaskLevel, taskLevel);
				taskManager.MinThreads	= minThreads;
				taskManager.MaxThreads	= maxThreads;
			}
		}
		
		return taskManager;
	}
	#endregion
	#region Operations
	/// <summary>
	/// An out-of-range level is logged but still accepted, because it is wrapped with %. C# % keeps
	/// the dividend's sign, so negative levels get the length added back. With 32 levels, 40
	/// becomes 8, and -1 or -33 become 31.
	/// </summary>
	bool addTask(int taskLevel, object task, ITaskOwner owner, string name)
	{
		int totalTaskLevels				= taskManagers.Length;

		if (taskLevel >= totalTaskLevels)
		{
			Debug.LogError("taskLevel >= taskManagers.Length");
		}
		
		taskLevel						%= totalTaskLevels;
		
		if (taskLevel < 0)
		{
			taskLevel					+= totalTaskLevels;
		}
		
		TaskManager taskManager			= getTaskManagerAtLevel(ref taskManagers, ref currentHighestTaskLevel, taskLevel, minNumberOfThreadsPerTaskLevel, maxNumberOfThreadsPerTaskLevel);
		
		return taskManager.addTask(task, owner, name);
	}
	
	bool addImmortalTask(int taskLevel, object task, ITaskOwner owner, string name)
	{
		int totalTaskLevels				= immortalTaskManagers.Length;

		if (taskLevel >= totalTaskLevels)
		{
			Debug.LogError("taskLevel >= immortalTaskManagers.Length");
		}
		
		taskLevel						%= totalTaskLevels;
		
		if (taskLevel < 0)
		{
			taskLevel					+= totalTaskLevels;
		}
		
		TaskManager taskManager			= getTaskManagerAtLevel(ref immortalTaskManagers, ref currentHighestImmortalTaskLevel, taskLevel, minNumberOfThreadsPerImmortalTaskLevel, maxNumberOfThreadsPerImmortalTaskLevel);
		
		return taskManager.addTask(task, owner, name);
	}
	#endregion
	#region Tasks Management
	void cleanupPendingTasks()
	{
		cleanupTasks(ref taskManagers);
	}
	
	void cleanupImmortalPendingTasks()
	{
		cleanupTasks(ref immortalTaskManagers);
	}
	
	static
	void cleanupTasks(ref TaskManager[] taskManagers)
	{
		foreach (TaskManager taskManager in taskManagers)
		{
			if (taskManager != null)
			{
				taskManager.cleanupTasks();
			}
		}
	}
	#endregion
	#region Thread Management
	static
	void killAllThreads(ref TaskManager[] taskManagers)
	{
		foreach (TaskManager taskManager in taskManagers)
		{
			if (taskManager != null)
			{
				taskManager.killAllThreads();
			}
		}
	}
	#endregion
	#region Unity Operations
	/// <summary>
	/// The first enabled instance becomes the manager and initializes. Any other instance logs an
	/// error and destroys its own GameObject.
	/// </summary>
	void OnEnable()
	{
		if (manager == null)
		{
			s_destroying			= false;
			
			manager					= this;

			Internal_Initialize();
		}
		else
		{
			if (manager != this)
			{
				Debug.LogError(string.Format("{0}: there are more than one {0} in scene. This should not happen.", typeof(YieldableTaskManager).Name));
				
				Destroy(gameObject);
			}
		}
	}

	void OnDisable()
	{
		if (manager == this)
		{
			s_destroying			= true;
			
			Internal_Deinitialize();
			
			manager					= null;
		}
	}
	#endregion
	#endregion
	
	/// <summary>
	/// Holds one level's FIFO task queue and its pool of worker coroutines, all running on the
	/// singleton's MonoBehaviour.
	/// </summary>
	private class TaskManager
	{
		/// <summary>
		/// Per-worker slot state. Because this is a struct, changes must go through m_threads[i] or
		/// be copied back into the array.
		/// </summary>
		private struct Thread
		{
			/// <summary>
			/// Stop ends the worker loop. Pause leaves the coroutine alive but idle, so it can be
			/// resumed without starting a new one.
			/// </summary>
			public const int			kFlagsStop				= (1 << 0);
			public const int			kFlagsPause				= (1 << 1);
			
			public int flags;
			public Coroutine handle;
			public object currentTask;
			
			public bool paused
			{
				get {
					return alive && ((flags & kFlagsPause) != 0);
				}
			}
			
			public bool stopped
			{
				get {
					return alive && ((flags & kFlagsStop) != 0);
				}
			}
			
			public bool running
			{
				get {
					return alive && (flags == 0);
				}
			}
			
			public bool alive
			{
				get {
					return handle != null;
				}
			}
			
			public bool busy
			{
				get {
					return currentTask != null;
				}
			}
		}
		
		const int					kTaskInitialCap				= 128;
		const int					kDefaultTaskOnThreadRatio	= 2;
		const int					kDefaultMinThreads			= 8;
		const int					kDefaultMaxThreads			= 32;
		
		const float					kCheckDeadLockRate			= 5.0f;
		
		internal int				taskLevel					= -1;
		
		/// <summary>
		/// Allow the maximum number of threads to return to 0 when there are tasks to be run. 
		/// It is disabled by default and generally should not be enabled because it could cause no tasks to run.
		/// However, it may be used for testing new tasks.
		/// </summary>
		public bool					allowZeroThreadsWhenHasTasks	= false;
		
		/// <summary>
		/// These two queues are kept in step: each enqueue and dequeue touches both, so the owner
		/// at the head belongs to the task at the head.
		/// </summary>
		Queue<object>				tasks						= new Queue<object>(kTaskInitialCap);
		Queue<ITaskOwner>			ownersQueue					= new Queue<ITaskOwner>(kTaskInitialCap);
		
		/// <summary>
		/// Slots indexed by thread id. The array grows to the largest pool size requested and never
		/// shrinks, and slots from lastThreadId upward hold paused or dead workers.
		/// </summary>
		Thread[]					m_threads					= null;
		int							taskOnThreadRatio			= kDefaultTaskOnThreadRatio;
		int							minThreads					= kDefaultMinThreads;
		int							maxThreads					= kDefaultMaxThreads;
		
		#region Thread Status Stats
		int							lastThreadId				= 0;
		int							runningThreads				= 0;
		#endregion
		
		#region Task Counters
		long						totalQueuedTasks			= 0;
		
		int							queuedTasks					= 0;
		int							executingTasks				= 0;
		#endregion
		
		#region Deadlock Check
		long						lastTotalQueuedTasks		= 0;
		long						lastQueuedTasks				= 0;
		
		float						nextCheckDeadLockTime		= 0.0f;
		#endregion
		
		TaskManager() {}
		
		public
		TaskManager(int taskLevel) : this()
		{
			this.taskLevel		= taskLevel;
		}
		
		#region Task Properties
		public int QueuedTasks
		{
			get { return queuedTasks; }
		}
		#endregion
		
		#region Thread Properties
		public int TaskLevel
		{
			get { return taskLevel; }
		}
		
		/// <summary>
		/// A zero or negative ratio becomes 1, which keeps the division in
		/// adjustThreadCountWithAddedTasks valid. The pool is then resized at once.
		/// </summary>
		public int TaskOnThreadRatio
		{
			get {
				return taskOnThreadRatio;
			}

			set {
				if (value <= 0)
				value						= 1;
				
				taskOnThreadRatio			= value;
			
				adjustThreadCountWithAddedTasks(0); // self adjust without adding tasks
			}
		}
		
		public int MinThreads
		{
			get {
				return minThreads;
			}

			// Raising the minimum above the maximum also raises the maximum, so minThreads never
			// exceeds maxThreads. Values below 1 become 1.
			set  {
				if (value <= 0)
					value					= 1;
				
				if (value > maxThreads)
					maxThreads				= value;
				
				minThreads					= value;
				
				adjustThreadCountWithAddedTasks(0);
			}
		}
		
		public int MaxThreads
		{
			get {
				return maxThreads;
			}

			// A maximum below the minimum is raised to it. Lowering the maximum can shrink a
			// running pool, because the threads setter clamps to maxThreads.
			set {
				if (value < minThreads)
					value					= minThreads;
				
				maxThreads					= value;
				
				adjustThreadCountWithAddedTasks(0);
			}
		}
		#endregion
		#region Private
		/// <summary>
		/// Growing the pool hands out ids from lastThreadId upward, reviving paused coroutines or
		/// starting new ones. Shrinking it pauses the highest ids. With 8 running, setting 5 pauses
		/// slots 7, 6 and 5; setting 6 later just clears the pause on slot 5.
		/// </summary>
		int threads
		{
			get {
				return runningThreads;
			}

			set {
				if (value < 0)
					value					= 0;
				else
				if (value > maxThreads)
					value					= maxThreads;

				int requestedThreads		= value - runningThreads;
				
				if (requestedThreads != 0)
				{
					if (m_threads == null || m_threads.Length < value)
						System.Array.Resize(ref m_threads, value);
					
					// Dropping to zero while tasks wait is refused with an error and leaves the
					// pool as it is.
					if (!allowZeroThreadsWhenHasTasks && value == 0 && tasks.Count > 0)
					{
						Debug.LogError(string.Format("TaskManager{0}: cannot set number of threads to zero when there are tasks to run.\nTo accomplish this set {1} to {2}.", taskLevel, "allowZeroThreadsWhenHasTasks", "true"));
					}
					else
					{
						if (requestedThreads > 0)
						{
							if (lastThreadId >= m_threads.Length)
							{
								Debug.LogWarning(string.Format("TaskManager{0}: <b>max number of {1} threads reached.", taskLevel, maxThreads));
							}
							else
							{
								for (int i = 0;i < requestedThreads;++i)
								{
									int				threadId			= lastThreadId++;
									
									if (m_threads[threadId].alive)
									{
										// re-use the thread (this would help to avoid leaks)
										m_threads[threadId].flags		&= ~Thread.kFlagsPause;
									}
									else
									{
										// The slot is stored before StartCoroutine because Unity
										// runs worker_thread up to its first yield immediately,
										// and that code reads this slot. The slot is stored again
										// afterward to keep the handle.
										Thread		t					= new Thread();
										m_threads[threadId]				= t;
										
										t.handle						= YieldableTaskManager.manager.StartCoroutine(worker_thread(threadId));

										m_threads[threadId]				= t;
									}
								}
								
								runningThreads							= value;
							}
						}
						else
						{
							if (requestedThreads < 0)
							{
								requestedThreads						= -requestedThreads;
								
								for (int i = 0;i < requestedThreads;++i)
								{
									--lastThreadId;
									
									int			threadId				= lastThreadId;
									
									m_threads[threadId].flags			|= Thread.kFlagsPause;
								}
								
								runningThreads							= value;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// A pause takes effect only between tasks: a worker already inside a task finishes it
		/// first. When the stop bit ends the loop, the slot is reset to an empty Thread.
		/// </summary>
		System.Collections.IEnumerator 	worker_thread(int threadId)
		{
			bool						didDequeue				= false;
			
			while ((m_threads[threadId].flags & Thread.kFlagsStop) == 0)
			{
				// delay at the start not to pump through the queue to quickly
				yield return null;
				
				if ((m_threads[threadId].flags & Thread.kFlagsPause) == 0)
				{
					// task
					object						task;
					ITaskOwner					owner;
					string						name;
					// With nothing queued, task and owner come back null, so the worker yields
					// null and waits another frame before looping.
					didDequeue					= dequeueTask(out task, out owner, out name);
					
					if (didDequeue)
					{
						++executingTasks; ++YieldableTaskManager.manager.totalExecutingTasks;
					}
					
					m_threads[threadId].currentTask		= task;
					
					if (owner != null)
						owner(task, YieldableTaskManager.TaskState.Started);
					
					// An IEnumerator is stepped here and each Current is yielded, so the nested
					// routine's waits are honored inside this worker. Any other object is yielded
					// directly for Unity to handle.
					if (task != null && task is System.Collections.IEnumerator)
					{
						// handle nested enumerator here
						System.Collections.IEnumerator		ieTask = (System.Collections.IEnumerator)task;
						while (ieTask.MoveNext())
						{
							yield return ieTask.Current;
						}
					}
					else
					{
						yield return task;
					}
					
					if (owner != null)
						owner(task, YieldableTaskManager.TaskState.Ended);
					
					m_threads[threadId].currentTask		= null;
					
					if (didDequeue)
					{
						--executingTasks; --YieldableTaskManager.manager.totalExecutingTasks;
						
						++YieldableTaskManager.manager.totalExecutedTasks;
					}
				}
			}
			
			m_threads[threadId]			= new Thread();
			
			yield break;
		}
		
		/// <summary>
		/// The target size is (queued + added) / ratio, raised to minThreads and then capped at
		/// maxThreads by the setter. With ratio 2, min 8 and max 64: 5 queued gives 2, raised to 8;
		/// 31 gives 15; 200 gives 100, capped at 64.
		/// </summary>
		void adjustThreadCountWithAddedTasks(int addedTasks)
		{
			int					tasksCount			= tasks.Count;
			
			int					requiredThreads		= (addedTasks + tasksCount) / taskOnThreadRatio;
			
			if (requiredThreads < minThreads)
			{
				requiredThreads			= minThreads;
			}
			
			if (threads != requiredThreads)
			{
				threads = requiredThreads;
			}
		}
		#endregion
		#region IO
		/// <summary>
		/// Resizes the pool first, counting the new task through addedTasks = 1, then enqueues the
		/// task and its owner together.
		/// </summary>
		internal bool addTask(object task, ITaskOwner owner, string name)
		{
			adjustThreadCountWithAddedTasks(1);
			
			// tasks
			tasks.Enqueue(task);
			
			// owner
			ownersQueue.Enqueue(owner);
			
			// counter
			queuedTasks					= tasks.Count;
			totalQueuedTasks			+= 1;
			
			// global stats updates
			++YieldableTaskManager.manager.totalAddedTasks;
			
			return true;
		}
		
		/// <summary>
		/// Each successful dequeue resizes the pool. As the queue drains, high-id workers are
		/// paused, possibly including the caller, which then idles after its current task.
		/// </summary>
		bool dequeueTask(out object task, out ITaskOwner owner, out string name)
		{
			if (tasks.Count > 0)
			{
				task							= tasks.Dequeue();
				owner							= ownersQueue.Dequeue();
				name							= null;
				
				queuedTasks						= tasks.Count;
				
				// global stats updates
				++YieldableTaskManager.manager.totalDequeuedTasks;
				
				adjustThreadCountWithAddedTasks(0); // self adjust without adding tasks
				
				return true;
			}
			else
			{
				task						= null;
				owner						= null;
				name						= null;
				
				return false;
			}
		}
		
		/// <summary>
		/// Drains the queue through dequeueTask and tells each owner Cancelled, leaving tasks that
		/// are already running untouched.
		/// </summary>
		internal void cleanupTasks()
		{
			int						count		= tasks.Count;
			
			if (count > 0)
			{
				Debug.LogWarning(string.Format("TaskManager{0}: clearing {1} task(s).", taskLevel, count));
				
				YieldableTaskManager.manager.totalCleanedTasks	+= count;
				
				object					task;
				ITaskOwner				owner;
				string					name;
				while (dequeueTask(out task, out owner, out name))
				{
					if (owner != null)
						owner(task, YieldableTaskManager.TaskState.Cancelled);
				}
				
				queuedTasks				= tasks.Count;
			}
		}
		
		/// <summary>
		/// Stops the coroutines in slots 0 to runningThreads-1 and resets those slots. It then
		/// zeroes the id counters so the next grow starts again from slot 0.
		/// </summary>
		internal void killAllThreads()
		{
			int	count			= runningThreads;
			
			if (count > 0)
			{
				Debug.LogWarning(string.Format("TaskManager{0}: killing {1} thread(s).", taskLevel, count));
				
				for (int i = 0;i < count;++i)
				{
					Thread		t			= m_threads[i];
					
					if (t.alive)
					{
						YieldableTaskManager.manager.StopCoroutine(t.handle);
						
						m_threads[i]		= new Thread();
					}
				}
				
				lastThreadId	= 0;
				runningThreads	= 0;
			}
		}
		#endregion
		#region Operations
		internal void update()
		{

		}
		
		#region Debug
		/// <summary>
		/// Runs at most once every kCheckDeadLockRate unscaled seconds. If nothing was enqueued and
		/// the queue length is unchanged since the last snapshot, while every running worker is
		/// busy, it logs a deadlock. It also logs when the count of slots in the running state
		/// differs from runningThreads.
		/// </summary>
		void checkDeadLock()
		{
			float		time		= Time.unscaledTime;
			
			if (time >= nextCheckDeadLockTime)
			{
				nextCheckDeadLockTime		= time + kCheckDeadLockRate;
				
				// test #1
				if (lastTotalQueuedTasks == totalQueuedTasks && lastQueuedTasks == queuedTasks)
				{
					int		busyCount		= 0;
					
                    int     count           = runningThreads;
					for (int i = 0;i < count;++i)
					{
						if (m_threads[i].busy)
							++busyCount;
					}
					
					// busyCount > 0 excludes an empty pool, where 0 >= 0 would otherwise match.
					if (busyCount > 0 && busyCount >= count)
					{
						Debug.LogError("Dead lock condition met for Task Manager at level: " + taskLevel + " totalQueuedTasks: " + totalQueuedTasks);
					}
				}
				else
				{
					lastTotalQueuedTasks		= totalQueuedTasks;
					lastQueuedTasks				= queuedTasks;
				}
				
				// test #2
				if (m_threads != null)
				{
					int		runningCount		= 0;

                    int     count               = m_threads.Length;
					for (int i = 0;i < count;++i)
					{
						Thread		item	= m_threads[i];
						if (item.running)
							++runningCount;
					}
					
					if (runningCount != runningThreads)
					{
						Debug.LogError("Invalid state condition met for Task Manager at level: " + taskLevel + " runningThreads: " + runningThreads + " runningCount: " + runningCount);
					}
				}
			}
		}
		#endregion
		#endregion
	}
}
