#region

using System.Runtime.CompilerServices;
using QECommon;

#endregion

namespace QuantumOSC.Features;

public sealed partial class SteamStrategy : WindowsGameDetectorStrategyBase;
