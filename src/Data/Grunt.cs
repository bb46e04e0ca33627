using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace TorvoTro.OFE.Data
{
	///<summary>The loader: one background thread that loads queued items in turn.</summary>
	public static class Grunt
	{
		private static readonly Queue<ILoadable> queue = new Queue<ILoadable>();
		private static Thread thread;
		private static bool running;

		///<summary>The full path of the folder that content file names are relative to (Core.Directory).</summary>
		public static string FullPath { get { return Path.GetFullPath(Core.Directory); } }

		///<summary>Queues an item; the loader thread calls its LoadNow, then its OnLoaded if it IsLoaded.</summary>
		public static void Enqueue(ILoadable item)
		{
			lock(queue)
			{
				queue.Enqueue(item);
				Monitor.Pulse(queue);
			}
		}

		///<summary>Starts the loader thread. Items queued before it are loaded then.</summary>
		internal static void Init()
		{
			running = true;
			thread = new Thread(work) { IsBackground = true, Name = "Grunt" };
			thread.Start();
		}

		///<summary>Stops the loader thread once the item it is loading is done.</summary>
		internal static void Shutdown()
		{
			lock(queue)
			{
				running = false;
				Monitor.Pulse(queue);
			}
			thread.Join();
			thread = null;
		}

		private static void work()
		{
			while(true)
			{
				ILoadable item;
				lock(queue)
				{
					while(running && queue.Count == 0)
						Monitor.Wait(queue);
					if(!running)
						return;
					item = queue.Dequeue();
				}

				// A failure is logged, so one bad file does not stop the loader.
				try
				{
					item.LoadNow();
					EventHandler onLoaded = item.OnLoaded;
					if(item.IsLoaded && onLoaded != null)
						onLoaded(item, EventArgs.Empty);
				}
				catch(Exception e)
				{
					Debug.LogFailure("Grunt could not load \"" + item.PathAndFilename + "\": " + e.Message);
				}
			}
		}
	}
}
