/*
 * A serializable addon item type that adds no data to FGameItemBase.
 */
using System;
using UnityEngine;

[Serializable]
public class FAddonInfo : FGameItemBase
{
    #region Data

    #endregion
}
