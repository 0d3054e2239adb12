using System;
using UnityEngine;
#pragma warning disable 1591
/// <summary>
/// Class to pass sinle displayable strings about a player
/// </summary>
[Serializable]
public class FSingleDataInfo
{
    public string title;
    public string data;
    public int importance = 0;

    public FSingleDataInfo(string tl, string dt , int im = 0)
    {
        title = tl;
        data = dt;
        importance = im;
    }

    /// <summary>
    /// Copy constructor; the source must not be null.
    /// </summary>
    public FSingleDataInfo(FSingleDataInfo or)
    {
        title = or.title;
        data = or.data;
        importance = or.importance;
    }
}
