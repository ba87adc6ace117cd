/*
 * Runs a process's steps in order, printing each step's title to the terminal, then passing itself
 * as the progress sink the step reports to.
 */
using System;
using Zenranix.Modeler.Core.Gui;
using Zenranix.Modeler.Utility.Progress;

namespace Zenranix.CommandLine.Shared.Progress {
	class ProcessRunner : IProgressInfo {
		private readonly IProcess process;
		private readonly ITerminal terminal;
		public ProcessRunner(IProcess process, ITerminal terminal) {
			this.process = process;
			this.terminal = terminal;
		}
		/// <summary>
		/// Cancellation is never reported as pending, and setting Cancelled has no effect.
		/// </summary>
		public bool CancellationPending { get { return false; } }
		public bool Cancelled { get { return false; } set { } }
		public void ReportMessage(string message) {
			terminal.WriteLine(string.Format(" * {0}", message));
		}
		/// <summary>
		/// Progress counts are dropped; only messages reach the terminal.
		/// </summary>
		public void ReportProgress(long current, long total) {	}
		public void Run() {
			foreach (Step step in process.Steps) {
				terminal.WriteLine(string.Format("Executing step '{0}'",step.Title));
				step.Run(this);
			}
		}
	}
}
