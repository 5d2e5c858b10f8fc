/*
 * Delegate type that reports a named asset bundle's download progress.
 */
namespace Source.Core.AssetBundleServices 
{
    public delegate void DownloadProgessHandler(string assetBundleName, float downloadProgress);
}
