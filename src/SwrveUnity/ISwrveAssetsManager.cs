/*
 * CDN roots for images and fonts, the set of assets on disk, and a queued asset download run as an
 * IEnumerator with a callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SwrveUnity
{
    // Interface used to download assets
    public interface ISwrveAssetsManager
    {
        string CdnImages { get; set; }
        string CdnFonts { get; set; }

        HashSet<string> AssetsOnDisk { get; set; }

        IEnumerator DownloadAssets(HashSet<SwrveAssetsQueueItem> assetsQueue, Action callBack);
    }
}
