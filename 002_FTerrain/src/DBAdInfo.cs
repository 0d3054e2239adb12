/*
 * Holds an ad's image and link addresses with a priority, and compares ads by priority so sorting
 * puts lower values first.
 */
using System;              
using UnityEngine;

[Serializable]
public class DBAdInfo : IComparable<DBAdInfo>
{
    public string imageURL;
    public string linkURL;
    public int priority;

    public DBAdInfo()
    {
        imageURL = string.Empty;
        linkURL  = string.Empty;
        priority = -1;
    }

    public int CompareTo(DBAdInfo other)
    {
        if (other == null)
        {
            // A null ad sorts before any instance.
            return 1;
        }

        return priority.CompareTo(other.priority);
    }
}
