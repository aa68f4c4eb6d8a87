/*
 * Abstract base for a listening endpoint that TerminalManager builds from configuration, starts,
 * stops and asks to send data. The constructor calls Initialize, so an override runs before the
 * derived constructor body and before object-initializer values such as Name or Port are set.
 */
using System;
using System.Diagnostics;

namespace Selriren.Zalvinia.TachoData.TachoTerminal
{
	internal abstract class Terminal : IDisposable
	{
		protected readonly TerminalManager TerminalManager;
		protected abstract void Initialize();
		public abstract void Dispose();
		protected abstract void OnData(EventArgs args);

		public abstract void Start();
		public abstract void Stop();

		public abstract bool SendData(int id, byte[] bytes);

		protected readonly TraceSwitch TsTerm = new TraceSwitch("Terminal", "Terminal");

		protected Terminal(TerminalManager terminalManager)
		{
			TerminalManager = terminalManager;
			Init();
		}

		private void Init()
		{
			Initialize();
		}

		[Conditional("DEBUG")]
		protected virtual void WriteLine(string message)
		{
			Trace.WriteLine(message);
		}

		public virtual void BrokeLink()
		{
		}

		public string Name { get; set; }

		public string Protocol { get; set; }
	}
}
