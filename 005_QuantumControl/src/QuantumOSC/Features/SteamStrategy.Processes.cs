#region


#endregion

namespace QuantumOSC.Features;

public sealed partial class SteamStrategy;
