namespace FeatureRoute;

/// <summary>
/// A provider that subscribes to the controlers of a feature route type in the <see cref="FeatureRouteManager"/>.
/// </summary>
public interface IFRProvider
{
}
