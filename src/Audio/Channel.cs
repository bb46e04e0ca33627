using OpenTK.Audio.OpenAL;
using System;
using System.Collections.Generic;

namespace TorvoTro.OFE.Audio
{
	///<summary>Provides access to an available audio channel.</summary>
	public class Channel
	{
		/// <summary>
		/// reserveCount and Reserve are not read yet.
		/// </summary>
		private const int reserveCount = 4;
		private bool isDisposed;

		internal int alSource;
		/// <summary>
		/// Init must run before AttachToFree, or the lock will be taken on a null object.
		/// </summary>
		private static object threadLock;
		
		///<summary>Perform any needed initialization.</summary>
		internal static void Init()
		{
			threadLock = new object();
		}
		
		
		internal Channel()
		{
			// A new OpenAL source is made on each call, and a source limit reached shows up as an
			// AL error right after.
			alSource = AL.GenSource();
			
			var error = AL.GetError();

			if(error != ALError.NoError)
			{
				Debug.LogFailure("Hardware doesn't support any more audio channels!");
				throw new InvalidOperationException("Hardware doesn't support any more audio channels.");
			}
		}
		
		~Channel()
		{
			// The finalizer deletes the AL source at most once, with any AL errors logged before
			// and after the delete.
			if(!isDisposed)
			{
				Sound.LogErrors();
				
				if(AL.IsSource(alSource)) AL.DeleteSource(alSource);
				
				Sound.LogErrors();
				
				isDisposed = true;
			}
		}
		
		
		internal static List<Channel> Reserve
		{
			get; set;
		}

		///<summary>Find an open channel to use, or null if none is available.</summary>
		///<param name="buffer">The free-space buffer to use to get a channel.</param>
		public static Channel AttachToFree(AudioBuffer buffer)
		{
			lock(threadLock)
			{
				Channel c;
				
				try
				{
					// Any exception, including an out-of-sources failure, makes this method return
					// null and not throw.
					c = new Channel();   //will try to create new channel first. If we're already maxxed, then we'll see the exception below.
					c.attach(buffer);
					return c;
				}
				catch
				{
					return null;  //we're out of channels and will have to wait for one to free
				}
			}
		}

		///<summary>Returns the number of this channel.</summary>
		public int Number
		{
			get; private set;
		}

		///<summary>Determines if this channel is in use.</summary>
		public bool IsInUse
		{
			get
			{
				if(AttachedBuffer != null)
					return true;
				else
					return false;
			}
		}
		
		///<summary>Returns the Sound or resident Buffer using this channel.</summary>
		public AudioBuffer AttachedBuffer
		{
			get; private set;
		}
		
		
		private void attach(AudioBuffer buffer)
		{
			if(buffer != null)
			{
				// The buffer leaves its previous channel before it is tied to this one, so it only
				// ever holds one channel.
				buffer.FreeChannel();
				AttachedBuffer = buffer;
				buffer.Channel = this;
			}
		}

		///<summary>Release this channel back to the source, free for use.</summary>
		internal void Free()
		{
			if(AttachedBuffer != null)
			{
				AttachedBuffer.Channel = null;
				AttachedBuffer = null;
			}
		}
	}

}
