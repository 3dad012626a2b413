namespace Bundlr
{
	/// <summary>
	/// Declares the bundles, then the assets and levels held in them, and builds the Loader.
	/// </summary>
	public interface LoaderBuilder
	{
		LoaderBuilder AddBundle(string name, long size);
		LoaderBuilder AddAsset(string name, string[] bundles);
		LoaderBuilder AddLevel(string name, string[] bundles);
		LoaderBuilder SetBundleProvider(BundleProvider provider);
		Loader Build();
	}
}
