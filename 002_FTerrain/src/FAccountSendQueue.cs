/*
 * Buffers game data for one account by scope and sends it in batches. Add puts each datum in the
 * queue for its scope and raises a running total. Sync moves up to 64 items per scope into that
 * scope's send buffer and sends every buffer through the account. It calls back once, after every
 * scope has answered. A buffer is cleared only after a successful send, so data from a failed send
 * stays in the buffer for a later Sync.
 */
using System;
using System.Collections.Generic;
using LorsaVex;
using UnityEngine;

/// <summary>
/// 用不同类型的Queue实现的存储和发送队列.
/// </summary>
public sealed class FAccountSendQueue
{
    /// <summary>
    /// Holds one scope's waiting data plus the batch currently being sent.
    /// </summary>
    public class GQ : Queue<GameDatum>
    {
        public List<GameDatum> sendBuffer;

        public GQ()
		{
            sendBuffer = new List<GameDatum>(MaxSendBufferLength);
		}

        public GQ(int capacity) : base(capacity)
        {
            sendBuffer = new List<GameDatum>(MaxSendBufferLength);
        }

        public GQ(IEnumerable<GameDatum> collection) : base(collection)
        {
            sendBuffer = new List<GameDatum>(MaxSendBufferLength);
        }

        /// <summary>
        /// Tops the buffer up to its capacity from the front of the queue and keeps the items in
        /// order. For example, with 10 unsent items left in the buffer and 100 queued, it moves 54,
        /// leaving 64 buffered and 46 queued.
        /// </summary>
        public void FillSendBuffer()
        {
            int count = Mathf.Min(sendBuffer.Capacity - sendBuffer.Count, Count);
            for (int i = 0; i < count; i++)
            {
                sendBuffer.Add(Dequeue());
            }
        }
    }

	public class GameDataQueue : Dictionary<GameDatumScope, GQ>
	{
        public GameDataQueue() : base()
		{
		}

        /// <summary>
        /// Creates a scope's queue the first time that scope is seen, so this method adds entries
        /// only for scopes that have received data.
        /// </summary>
        public void Add(GameDatum datum)
        {
            GQ dataQueue;
            TryGetValue(datum.scope, out dataQueue);
            if (dataQueue == null)
            {
                dataQueue = new GQ();
                this[datum.scope] = dataQueue;
            }
            dataQueue.Enqueue(datum);
        }
	}

    private GameDataQueue m_Queue;
    private FAccount m_Account;

    private const int MaxSendBufferLength = 64;

    /// <summary>
    /// Total data waiting to be sent, across all scopes: added since the last Sync, or left queued
    /// by it.
    /// </summary>
    private int count;

    public FAccountSendQueue(FAccount account)
    {
        if (account == null)
        {
            throw new ArgumentNullException("account");
        }

        m_Account = account;
        m_Queue = new GameDataQueue();
        count = 0;
    }

    public void Add(GameDatum datum)
    {
        m_Queue.Add(datum);
        count += 1;
    }

    public void Sync(Action<Error> callback)
    {
        Debug.Log(string.Format("<b>m_SendQueue.Sync() total count: {0}</b>", count));
        // If nothing waits to be sent, no data is sent and the callback is not called.
        if (count > 0)
        {
            GameDatumScope scope;
            GQ dataQueue = null;
            // One answer is expected for each scope, including scopes whose buffer is empty. The
            // callback fires when this count reaches zero.
            int queueCount = m_Queue.Count;
            Error result = Error.OperationSuccess;
            // Counts only the items still in the queues after the buffers are filled, and it
            // becomes the new total below.
            int pending = 0;
            foreach (var kvp in m_Queue)
            {
                scope = kvp.Key;
                dataQueue = kvp.Value;
                dataQueue.FillSendBuffer();
                pending += dataQueue.Count;
                Debug.Log(string.Format("<b>m_SendQueue.Sync() scope: {0} count: {1}</b>", scope, dataQueue.sendBuffer.Count));
                var sentQueue = dataQueue;
                m_Account.SendData(scope, sentQueue.sendBuffer, err =>
                {
                    // Any failing scope sets result, so the callback reports an error if at least
                    // one send failed. With several failures, the last one reported wins.
                    if (err != Error.OperationSuccess)
                    {
                        result = err;
                    }
                    else
                    {
                        sentQueue.sendBuffer.Clear();
                    }
                    queueCount -= 1;
                    if (queueCount <= 0)
                    {
                        Debug.Log(string.Format("<b>m_SendQueue.Sync() scope: {0} finished.</b>", scope));
                        if (callback != null)
                        {
                            callback(result);
                        }
                    }
                });
            }

            // Set as soon as every send has been started, not when the answers arrive.
            count = pending;
        }
    }
}
