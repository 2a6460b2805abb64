/*
 * Runs a function on its own thread and feeds it messages through a locked queue. The thread loops
 * on Receive, which parks it when the queue is empty, and Post enqueues a message and wakes the
 * thread only if it had parked. Send posts and then blocks until the thread calls Reply, which
 * makes a call synchronous. Quit posts null, which the loops in this program take as the signal to
 * end, and Join then waits for the thread.
 */
using System.Collections.Generic;
using System.Threading;

namespace PictureSetViewLite
{
	public class Actor
	{
		private Queue<object> queue = new Queue<object>();
		private object res;
		private Thread th;
		private object queueLock = new object();
		private object resLock = new object();
		private object sendLock = new object();
		private bool working;
		private bool stopRequest;

		public Actor()
		{
		}

		public Actor(ParameterizedThreadStart fn)
		{
			Create(fn);
		}

		public Actor Create(ParameterizedThreadStart fn)
		{
			th = new Thread(fn);
			working = true;
			th.Start(this);
			return this;
		}

		public void Post(object msg)
		{
			lock (queueLock)
			{
				queue.Enqueue(msg);
				if (!working)
				{
					working = true;
					Monitor.Pulse(queueLock);
				}
			}
			Thread.Yield();
		}

		public object Send(object msg)
		{
			lock (sendLock)
			{
				// Holding resLock before posting means the worker's Reply cannot pulse until Wait
				// has released the lock, so the reply is not missed; sendLock keeps one caller at
				// a time on the single res slot.
				lock (resLock)
				{
					Post(msg);
					Monitor.Wait(resLock);
					return res;
				}
			}
		}

		public object Receive()
		{
			Thread.Yield();
			lock (queueLock)
			{
				if (queue.Count == 0)
				{
					working = false;
					Monitor.Wait(queueLock);
				}
				// Each dequeue clears a pending stop request, so a request only affects the
				// message being handled when it was set.
				stopRequest = false;
				return queue.Dequeue();
			}
		}

		public void Reply(object result)
		{
			lock (resLock)
			{
				res = result;
				Monitor.Pulse(resLock);
			}
		}

		public bool HasQueue()
		{
			lock (queueLock)
			{
				return (queue.Count > 0);
			}
		}

		public bool IsWorking()
		{
			lock (queueLock)
			{
				return working;
			}
		}

		public void StopRequest()
		{
			lock (queueLock)
			{
				stopRequest = true;
			}
		}

		public bool IsStopRequested()
		{
			lock (queueLock)
			{
				return stopRequest;
			}
		}

		public void Quit()
		{
			Post(null);
			Thread.Yield();
		}

		public void Join()
		{
			th.Join();
			th = null;
		}
	}
}
