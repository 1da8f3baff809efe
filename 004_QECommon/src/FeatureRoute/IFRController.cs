namespace FeatureRoute;

/// <summary>
/// A controler that registers under a feature route type in the <see cref="FeatureRouteManager"/>.
/// </summary>
public interface IFRController
{
}
