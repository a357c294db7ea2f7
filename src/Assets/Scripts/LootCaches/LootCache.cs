/*
 * Holds a loot cache's contents as a settable list of items, with no logic of its own.
 */
using System.Collections.Generic;

namespace Assets.Scripts.LootCaches
{
    /// <summary>
    /// Items stays null until a caller assigns a list, since the property has no initializer.
    /// </summary>
    public class LootCache
    {
        // --------------------------------
        //            PROPERTIES
        // --------------------------------
        #region Properties

        public List<ILootCacheItem> Items { get; set; }

        #endregion // Properties
    }
}
