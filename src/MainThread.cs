/*
 * Lets other threads hand actions to Unity's main thread through a static queue; Enqueue, Clear
 * and the per-frame drain all lock it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MainThread : MonoBehaviour {
    private static readonly Queue<Action> taskQueue = new Queue<Action>();

    public static MainThread Instance { get; set; }

    void Awake() => Instance = this;

    void Update() {
        lock (taskQueue) {
            // The lock is reentrant, so an action that enqueues another runs it in this same
            // drain.
            while (taskQueue.Count > 0)
                taskQueue.Dequeue().Invoke();
        }
    }

    public void Enqueue(Action a) {
        lock (taskQueue) { taskQueue.Enqueue(a); }
    }

    public void Clear() {
        lock (taskQueue) { taskQueue.Clear(); }
    }
}
