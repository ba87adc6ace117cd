using System;
using Zenranix.Modeler.Utility.Progress;

namespace Zenranix.TorreTix {
	class ProcessRunner : IProgressInfo {
		public bool CancellationPending { get { return false; } }
		public bool Cancelled { get { return false; } set { } }
		public void ReportMessage(string message) {
			Console.WriteLine(string.Format(" * {0}", message));
		}
		public void ReportProgress(long current, long total) {	}
		public void Run(IProcess process) {
			foreach (Step step in process.Steps) {
				Console.WriteLine(string.Format("Executing step '{0}'",step.Title));
				step.Run(this);
			}
		}
	}
}
