/*
 * Objects grouped by BatchID that accept a shared material and an atlas region.
 */
using UnityEngine;

namespace Source.Game.Util
{
    public interface IBatchObject
    {
        string BatchID { get; }

        void SetBatchInfo(Material batchMaterial, RegionAtlas regionInfo);
    }
}
