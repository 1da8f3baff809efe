/*
 * Immutable value pairing a focus source, target path and focus state; as a record struct it
 * compares by these three values.
 */
namespace QuantumOSC.Features
{
	internal readonly record struct FocusChangedInfo
	{
		public QECommon.FOCUS_SOURCE Source { init; get; }
		public string TargetPath { init; get; }
		public FocusState State { init; get; }
		public FocusChangedInfo(QECommon.FOCUS_SOURCE Source, string TargetPath, FocusState State)
		{
			this.Source = Source;
			this.TargetPath = TargetPath;
			this.State = State;
		}

		/// <summary>
		/// Enables tuple-style unpacking: var (s, p, st) = info.
		/// </summary>
		public void Deconstruct(out QECommon.FOCUS_SOURCE Source, out string TargetPath, out FocusState State)
		{
			Source = this.Source;
			TargetPath = this.TargetPath;
			State = this.State;
		}
	}
}
