/*
 * Fluent builder: SetProvider returns the builder, then Build creates the Loader.
 */
namespace Loadr
{
	public interface LoaderBuilder
	{
		LoaderBuilder SetProvider(ResourceProvider provider);
		Loader Build();
	}
}
