// Stand-in for the phone itself (namespace TouchPhone): boot, the one UI thread with its SynchronizationContext, background work, waiting until idle.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using Android.App;

namespace TouchPhone
{
	public sealed partial class Phone
	{
		internal static Phone Current;
		static readonly object bootGate = new object();
		internal string AssetsDir, DataDir, LogFile;
		readonly Thread ui;
		readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
		int busy, running;
		DateTime lastActivity = DateTime.Now;
		static readonly TimeSpan idleTimeout = TimeSpan.FromSeconds(20);

		public static Phone Boot(string assetsDir, string dataDir)
		{
			lock (bootGate)
			{
				if (Current != null) return Current;
				Directory.CreateDirectory(dataDir);
				var p = new Phone(Path.GetFullPath(assetsDir), Path.GetFullPath(dataDir));
				Current = p;
				Application.Init();
				return p;
			}
		}

		Phone(string assetsDir, string dataDir)
		{
			AssetsDir = assetsDir;
			DataDir = dataDir;
			LogFile = Path.Combine(dataDir, "logcat.txt");
			ui = new Thread(Loop) { IsBackground = true, Name = "main" };
			ui.Start();
		}

		internal Java.IO.File Dir(string name)
		{
			var f = new Java.IO.File(Path.Combine(DataDir, name));
			Directory.CreateDirectory(f.Path);
			return f;
		}

		// The UI thread: one queue, a SynchronizationContext whose async-void operations count as work in progress.
		sealed class UiContext : SynchronizationContext
		{
			readonly Phone p;
			public UiContext(Phone p) { this.p = p; }
			public override void Post(SendOrPostCallback d, object state) => p.Post(() => d(state));
			public override void Send(SendOrPostCallback d, object state) => p.RunOnUi(() => d(state));
			public override void OperationStarted() => Interlocked.Increment(ref p.busy);
			public override void OperationCompleted() { Interlocked.Decrement(ref p.busy); p.Touch(); }
			public override SynchronizationContext CreateCopy() => this;
		}

		void Loop()
		{
			SynchronizationContext.SetSynchronizationContext(new UiContext(this));
			foreach (var a in queue.GetConsumingEnumerable())
			{
				Interlocked.Increment(ref running);
				try { a(); }
				catch (Exception e) { Crash(e); }
				finally { Interlocked.Decrement(ref running); Touch(); }
			}
		}

		void Touch() => lastActivity = DateTime.Now;
		internal bool OnUiThread => Thread.CurrentThread == ui;
		internal void Post(Action a) { Touch(); queue.Add(a); }

		// Work off the UI thread (page loads, pushes) that the phone waits for before it calls itself idle,
		// together with the async-void work it starts there and the continuations that come back to it.
		sealed class WorkerContext : SynchronizationContext
		{
			readonly Phone p;
			public WorkerContext(Phone p) { this.p = p; }
			public override void Post(SendOrPostCallback d, object state) => p.Background(() => d(state));
			public override void OperationStarted() => Interlocked.Increment(ref p.busy);
			public override void OperationCompleted() { Interlocked.Decrement(ref p.busy); p.Touch(); }
			public override SynchronizationContext CreateCopy() => this;
		}

		internal void Background(Action a)
		{
			Interlocked.Increment(ref busy);
			ThreadPool.QueueUserWorkItem(_ =>
			{
				SynchronizationContext.SetSynchronizationContext(new WorkerContext(this));
				try { a(); }
				catch (Exception e) { Post(() => Crash(e)); }
				finally { SynchronizationContext.SetSynchronizationContext(null); Interlocked.Decrement(ref busy); Touch(); }
			});
		}

		public void RunOnUi(Action a) => RunOnUi<object>(() => { a(); return null; });

		public T RunOnUi<T>(Func<T> f)
		{
			if (OnUiThread) return f();
			T result = default(T);
			ExceptionDispatchInfo error = null;
			using (var done = new ManualResetEventSlim())
			{
				queue.Add(() => { try { result = f(); } catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); } finally { done.Set(); } });
				done.Wait();
			}
			error?.Throw();
			return result;
		}

		internal void WaitIdle()
		{
			var end = DateTime.Now + idleTimeout;
			while (DateTime.Now < end)
			{
				if (queue.Count == 0 && running == 0 && busy <= 0 && (DateTime.Now - lastActivity).TotalMilliseconds > 60) return;
				Thread.Sleep(10);
			}
		}

		readonly List<string> crashes = new List<string>();

		/// <summary>
		/// UI work that throws is logged as AndroidRuntime's FATAL EXCEPTION and listed on the next
		/// screen, but the loop keeps taking work, whereas on Android an uncaught exception on the
		/// main thread ends the app's process.
		/// </summary>
		void Crash(Exception e)
		{
			if (e is System.Reflection.TargetInvocationException t && t.InnerException != null) e = t.InnerException;
			Android.Util.Log.Write("E", "AndroidRuntime", "FATAL EXCEPTION: main\n" + e);
			lock (crashes) crashes.Add(e.GetType().FullName + ": " + e.Message);
		}
	}
}
