/*
 * Lets socket callback threads run code on Unity's main thread. Callers put a delegate and its
 * argument array into a concurrent queue. A coroutine started in Awake drains the queue in order,
 * and waits 1/60 s whenever it finds the queue empty. An exception from a call is logged and does
 * not stop the coroutine.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;

public class InvokeMainThread : MonoBehaviour
{
    private struct InvokeObject
    {
        public RunMainMethod Method { get; set; }
        public object[] Objects { get; set; }
    }
    public delegate void RunMainMethod(object[] objs);
    private ConcurrentQueue<InvokeObject> methods;
    public static InvokeMainThread Instance;
    void Awake()
    {
        if(Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(this);
        }
        methods = new ConcurrentQueue<InvokeObject>();
        StartCoroutine(InvokeInMainMethod());
    }
    public void InvokeMethod(RunMainMethod method, object[] objects)
    {
        methods.Enqueue(new InvokeObject
        {
            Method = method,
            Objects = objects
        });
    }
    private IEnumerator InvokeInMainMethod()
    {
        while (true)
        {
            // There is no yield after a successful call, so everything already queued runs within
            // the same frame.
            if(methods.TryDequeue(out InvokeObject invoke))
            {
                try
                {
                    invoke.Method(invoke.Objects);
                }
                catch (Exception e)
                {
                    Debug.Log(e);
                }
            }
            else
            {
                yield return new WaitForSeconds(1 / 60f);
            }
        }
    }

}
