/*
 * Thread-safe FIFO buffer of Message objects: Push and Pop lock the inner Queue so threads can
 * share one instance, and Pop returns null on an empty queue instead of throwing.
 */
using System.Collections;

namespace RENMENO.Net.IPC
{
	/// <summary>
	/// Implements a FIFO queue for message delivery
	/// </summary>
	public class MessageQueue
	{
		//from the beginning we have used the C#-Queue container as it turns out that this suits us perfectly
		protected Queue _queue = new Queue();
		
		/// <summary>
		/// Default Constructor
		/// </summary>
		public MessageQueue()
		{
		}
		/// <summary>
		/// Inserts a new message at back of the internal queue.
		/// </summary>
		/// <param name="message">Message to insert</param>
		public void Push( Message message )
		{
			lock (_queue)
			{
				_queue.Enqueue( message );
			}
		}
		/// <summary>
		/// Takes the message from the front of the queue.
		/// </summary>
		/// <returns>The message or null</returns>
		public Message Pop()
		{
			Message msg;
			lock (_queue)
			{				
				// The Count check and Dequeue run under one lock, so no other Pop can empty the
				// queue between them.
				msg = _queue.Count > 0 ? _queue.Dequeue() as Message : null;
			}
			return msg;
		}
		/// <summary>
		/// Gets the size of the queue.
		/// </summary>
		public int Size
		{
			get { return _queue.Count; }
		}
	}//class
}//ns
