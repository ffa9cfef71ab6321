/*
 * Runs periodic callbacks and deferred actions from one persistent scene object. Start schedules
 * OnUpdate every 0.1 s. Each pass, while holding a lock on the instance, it gathers registered
 * IUpdatable objects whose 1-second or 0.1-second interval has elapsed and moves actions that are
 * past due into scratch lists. It then calls them outside the lock and logs any exception, so one
 * failure does not stop the rest. The static methods create the instance on demand and lock it
 * while changing the lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mineria.Utils
{
    // Place on the scene root to control IUpdatable components
    public class UpdateManager : MonoBehaviour
    {
    	// Update Callback Frequency
    	public enum UpdateInterval
    	{
    		/// <summary>
    		/// Only two distinct values exist, and every alias equals one of them. For example,
    		/// EveryFrame still runs every 0.1 s, not every frame.
    		/// </summary>
    		Every1Second,
    		Every0_1Second,
    		Update = Every0_1Second,
    		GAME = Every0_1Second,
    		Normal = Every1Second, GameObjectItem = Every1Second,
    		EveryFrame = Every0_1Second, FRAME = Every0_1Second, ScreenUpdate = Every0_1Second
    	}

        /// <summary>
        /// A queued action. DueTime is in Time.time seconds, and the entry itself is the handle
        /// given to CancelInvoke.
        /// </summary>
        private sealed class ActionEntry
        {
            public Action Callback;
            public float  DueTime;
        }

        private static UpdateManager s_instance;
        private static object s_lock = new object(); // lock object
    
        // Return true if a UpdateManager instance has been created.
        private static bool _EnsureInstance() {
            if (object.Equals (s_instance, null)) {
                lock (s_lock) {
                    if (object.Equals (s_instance, null)) {
                        s_instance = ReferenceUtil.GetOrCreateSingleton<UpdateManager> ();
                    }
                }
            }
    
            return !object.Equals (s_instance, null);
        }
        
        private static float s_CachedGameTime;
        
        public static float GameTime
        {
            get { return s_CachedGameTime; }
        }

        /// <summary>
        /// The first instance is kept across scene loads; later duplicates destroy their own
        /// GameObject.
        /// </summary>
        void Awake ()
        {
            _LastUpdateGameTime = Time.time;
            if (s_instance == null)
            {
                s_instance = this;
                DontDestroyOnLoad (this.gameObject);
            }
            else if (s_instance != this)
            {
                Destroy (this.gameObject);
            }
        }

        void Start ()
        {
            // The first pass runs 0.1 s after Start, then every 0.1 s, so nothing here fires more
            // often than that.
            InvokeRepeating("OnUpdate", 0.1f, 0.1f);
        }

        private void Update()
        {
            // Cached each frame so GameTime returns the latest frame's Time.time.
            s_CachedGameTime = Time.time;
        }
    
        private void OnEnable()
        {
            if (s_instance == null)
            {
                s_instance = this;
            }
        }
    
        /// <summary>
        /// Clearing the reference makes the next static access create a new instance.
        /// </summary>
        private void OnDestroy() 
        {
            if (s_instance == this)
            {
                s_instance = null;
            }
        }
        
        // Is the update manager currently paused
        public static bool IsPaused
        {
            // While paused, no callbacks are gathered. Queued actions stay queued and run after
            // resuming.
            get { return _EnsureInstance () && s_instance._isDisabled; } 
            set { 
                if (_EnsureInstance ()) {
                    lock (s_instance) {
                        s_instance._isDisabled = value;
                    }
                }
            }
        }
    
        // Registers a callback; an object already registered for the frequency is not added again.
        public static void RegisterCallback (IUpdatable updatee, UpdateInterval frequency = UpdateInterval.Every1Second)
        {
            // Every frequency value resolves to one of the two cases, so the updatee always lands
            // in a list.
            if (_EnsureInstance ())
            {
                lock (s_instance)
                {
                    switch (frequency)
                    {
                    case UpdateInterval.Every1Second:
                        if (!s_instance._rgSecond.Contains (updatee))
                        {
                            s_instance._rgSecond.Add (updatee);
                        }
                        break;
                    
                    case UpdateInterval.Every0_1Second:
                        if (!s_instance._rgDecisecond.Contains (updatee))
                        {
                            s_instance._rgDecisecond.Add (updatee);
                        }
                        break;
                    }
                }
            }
        }
        
        // Unregisters a callback function.
        public static void UnregisterCallback (IUpdatable updatee, UpdateInterval frequency = UpdateInterval.Every1Second)
        {
            if (_EnsureInstance ())
            {
                lock (s_instance)
                {
                    switch (frequency)
                    {
                    case UpdateInterval.Every1Second:
                        // Removing under a different frequency than it was registered with leaves
                        // the entry in place.
                        s_instance._rgSecond.Remove (updatee);
                        break;
                    
                    case UpdateInterval.Every0_1Second:
                        s_instance._rgDecisecond.Remove (updatee);
                        break;
                    }
                }
            }
        }
        
        public static object BeginInvoke (Action task)
        {
            ActionEntry timedAction = null;
            if (_EnsureInstance ())
            {
                // DueTime is the last pass's time, so the action runs on the first later pass
                // where Time.time has moved past it, about 0.1 s away.
                timedAction = new ActionEntry { Callback = task, DueTime = s_instance._LastUpdateGameTime };
                if (_EnsureInstance ())
                {
                    lock (s_instance)
                    {
                        s_instance._rgActions.Add (timedAction);
                    }
                }
            }
            // Null when no instance could be obtained; CancelInvoke ignores that.
            return timedAction;
        }
        
        public static object BeginInvoke (Action task, float delayInSeconds)
        {
            ActionEntry timedAction = null;
            if (_EnsureInstance ())
            {
                // Adds wall-clock seconds since the last pass to estimate the current game time.
                // Example: last pass at 50.0, called 0.04 s later with a 2 s delay, gives DueTime
                // 52.04.
                timedAction = new ActionEntry { Callback = task, DueTime = s_instance._LastUpdateGameTime 
                                                                      + (float)(DateTime.Now-s_instance._LastUpdateSystemTime).TotalSeconds 
                                                                      + delayInSeconds};
                lock (s_instance)
                {
                    s_instance._rgActions.Add (timedAction);
                }
            }
            return timedAction;
        }
        
        public static void CancelInvoke (object timerHandle)
        {
            if (_EnsureInstance ())
            {
                // Handles that are not ActionEntry, and actions that have already run, are
                // ignored.
                ActionEntry timerAction = timerHandle as ActionEntry;
                if (timerAction != null)
                {
                    lock (s_instance)
                    {
                        s_instance._rgActions.Remove (timerAction);
                    }
                }
            }
        }

        public static Coroutine BeginCoroutine (System.Collections.IEnumerator task)
        {
            if (_EnsureInstance()) {
                lock(s_instance) {
                    // The coroutine runs on the manager's persistent object, so it outlives scene
                    // loads but stops if that object is destroyed.
                    return s_instance.StartCoroutine(task);
                }
            }
            return null;
        }
        
        /// <summary>
        /// Coroutines already started and actions already moved to the due list are unaffected.
        /// </summary>
        public static void Clear ()
        {
            if (_EnsureInstance ())
            {
                lock (s_instance)
                {
                    s_instance._rgSecond.Clear ();
                    s_instance._rgDecisecond.Clear ();
                    s_instance._rgActions.Clear ();
                }
            }
        }
    
        private void OnUpdate ()
        {
            // Locks the same object the static methods lock, so list changes from them wait until
            // collection ends.
            lock (this)
            {
                _LastUpdateGameTime = Time.time; 
                _LastUpdateSystemTime = DateTime.Now;
                
                if (!_isDisabled)
                {
                    // The 1-second list is gathered about every tenth pass, since both checks use
                    // Time.time against the last collection.
                    if (Time.time - _LastSecondUpdate >= 1.0f)
                    {
                        _LastSecondUpdate = Time.time;
                        _rgCallbackDue.AddRange (_rgSecond);
                    }
            
                    if (Time.time - _LastDecisecondUpdate >= 0.1f)
                    {
                        _LastDecisecondUpdate = Time.time;
                        _rgCallbackDue.AddRange (_rgDecisecond);
                    }
                    
                    // The index advances only when nothing was removed, so no entry is skipped.
                    for (int i = 0; i < _rgActions.Count; )
                    {
                        if (_rgActions[i].DueTime < Time.time)
                        {
                            _rgActionsDue.Add (_rgActions[i]);
                            _rgActions.RemoveAt (i);
                        }
                        else
                        {
                            ++i;
                        }
                    }
                }
            }
            
            // Called outside the lock so other threads are not blocked by callbacks. Actions
            // queued from inside a callback wait for a later pass.
            for (int i = 0; i < _rgActionsDue.Count; i++)
            {
                try
                {
                    _rgActionsDue[i].Callback ();
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException (e);
                }
            }
            // Cleared afterwards so each due action runs exactly once.
            _rgActionsDue.Clear ();
            
            for (int i = 0; i < _rgCallbackDue.Count; ++i)
            {
                try
                {
                    _rgCallbackDue[i].OnUpdate ();
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException (e);
                }
            }
            
            _rgCallbackDue.Clear ();
        }
    
        private bool _isDisabled = false; // Used for suspend/resume functionality
        
        /// <summary>
        /// Seeded at construction so a delayed BeginInvoke before the first pass still has a base
        /// time.
        /// </summary>
        private DateTime    _LastUpdateSystemTime = DateTime.Now;
        private float       _LastUpdateGameTime;
        private float       _LastDecisecondUpdate;  // last time the 0.1-second callbacks were collected
        private float       _LastSecondUpdate;      // last time the 1-second callbacks were collected

        private List<ActionEntry> _rgActions = new List<ActionEntry> ();
        /// <summary>
        /// Scratch list, filled under the lock and emptied after each pass.
        /// </summary>
        private List<ActionEntry> _rgActionsDue = new List<ActionEntry> ();
        
        //The list of IUpdatable instances in our scene
        private List<IUpdatable>  _rgSecond = new List<IUpdatable>();
        private List<IUpdatable>  _rgDecisecond = new List<IUpdatable>(); 
        
        /// <summary>
        /// Scratch list of updatables gathered this pass; a registered object stays in _rgSecond or
        /// _rgDecisecond.
        /// </summary>
        private List<IUpdatable>  _rgCallbackDue = new List<IUpdatable>(); 
    }
}
