/*
 * Holds a pool of accounts and converts it to and from XML, writing the list as an "accts" element
 * of "acct" items and leaving the name out. The lookup helpers scan the list and skip null
 * entries. Adding or removing an account clears that account's game data and asks the shared
 * accounts manager to save the pool. Serializing also tells each account to save its game data.
 */
using LorsaVex;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// A list of accounts, which can be serialized & deserialized.
/// </summary>
[Serializable]
[XmlInclude(typeof(FAccountLink))]
[XmlInclude(typeof(FAccount))]
[XmlInclude(typeof(FAccountShadow))]
public sealed class FAccountPool
{
    /// <summary>
    /// Marked XmlIgnore, so it is not written to the XML and is null after Deserialize.
    /// </summary>
    [XmlIgnore]
    public string name;

    [XmlArrayItem("acct")]
    [XmlArray("accts")]
    public List<FAccountBase> accounts;

    /// <summary>
    /// Each of these filters builds a new list on every get, so callers can change the result
    /// without changing the pool.
    /// </summary>
    [XmlIgnore]
    public List<FAccountBase> NonLinkedAccounts
    {
        get { return accounts.FindAll(acc => { return acc != null && !acc.isLinked; }); }
    }

    [XmlIgnore]
    public List<FAccountBase> NonLinkedAccountsWithProgress
    {
        get { return accounts.FindAll(acc => { return acc != null && !acc.isLinked && acc.HasProgress; }); }
    }

    [XmlIgnore]
    public List<FAccountBase> LinkedAccounts
    {
        get { return accounts.FindAll(acc => { return acc != null && acc.isLinked; }); }
    }

    [XmlIgnore]
    public int Count
    {
        get { return accounts.Count; }
    }

    public FAccountPool()
    {
        accounts = new List<FAccountBase>(64);
    }

    /// <summary>
    /// Maps each account to its alias and then drops nulls, so null entries and accounts without an
    /// alias leave no gap, and the result can be shorter than Count.
    /// </summary>
    public List<string> GetAllUserAliases()
    {
        List<string> aliases = accounts.ConvertAll<string>(acc => { return acc != null ? acc.UserAlias : null; });
        aliases.RemoveAll(u => { return u == null; });
        return aliases;
    }

    public FAccountBase FindByUserID(string uid)
    {
        return accounts.Find(acc => { return acc != null && acc.UserID.CompareTo(uid) == 0; });
    }

    public FAccountBase FindByUserAlias(string alias)
    {
        return accounts.Find(acc => { return acc != null && acc.UserAlias != null && acc.UserAlias.CompareTo(alias) == 0; });
    }

    public FAccountBase Find(Predicate<FAccountBase> match)
    {
        return accounts.Find(match);
    }

    /// <summary>
    /// Returns false and changes nothing when an account with the same UserID is already present,
    /// so this path adds each UserID at most once.
    /// </summary>
    public bool AddAccount(FAccountBase account)
    {
        FAccountBase findAccount = accounts.Find(acc => { return acc != null && acc.UserID.CompareTo(account.UserID) == 0; });
        if (findAccount != null)
        {
            return false;
        }

        accounts.Add(account);

        // The account's game data is cleared right after it joins the pool, before the pool is
        // saved.
        account.ClearGameData();

        FAccountsManager.sharedManager.SaveAccountPool(this, false);

        return true;
    }

    /// <summary>
    /// The default account is never removed. For any other account, List.Remove takes the first
    /// equal entry. If there is no such entry it returns false, and then no data is cleared and
    /// nothing is saved.
    /// </summary>
    public bool RemoveAccount(FAccountBase account)
    {
        if (account.IsDefaultAccount || !accounts.Remove(account))
        {
            return false;
        }

        account.ClearGameData();

        FAccountsManager.sharedManager.SaveAccountPool(this, false);

        return true;
    }

    /// <summary>
    /// Never returns null: an empty input, a parse error, or a result that is not an FAccountPool
    /// each give a new empty pool, and the parse error is only logged.
    /// </summary>
    public static FAccountPool Deserialize(string serial)
    {
        if (string.IsNullOrEmpty(serial))
        {
            Debug.LogWarning("Serial is null or empty, returning new pool!");
            return new FAccountPool();
        }

        XmlSerializer s = new XmlSerializer(typeof(FAccountPool));
        FAccountPool pool = null;

        using (MemoryStream m = new MemoryStream(Encoding.UTF8.GetBytes(serial)))
        {
            try
            {
                using (XmlTextReader xr = new XmlTextReader(m))
                {
                    // With no resolver set, the reader does not load external resources that the
                    // XML refers to.
                    xr.XmlResolver = null;
                    pool = s.Deserialize(xr) as FAccountPool;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        if (pool == null)
        {
            pool = new FAccountPool();
        }

        return pool;
    }

    /// <summary>
    /// 序列化为XML字符串.
    /// </summary>
    public bool Serialize(out string serial, bool onBeforeQuit = false)
    {
        // If serialization throws, serial stays empty and false is returned.
        serial = string.Empty;
        bool success = true;

        XmlSerializer s = new XmlSerializer(this.GetType());

        using (MemoryStream m = new MemoryStream())
        {
            try
            {
                XmlTextWriter xw = new XmlTextWriter(m, Encoding.UTF8);
                s.Serialize(xw, this);
                // Rewinds the stream so the reader starts at the first written byte instead of at
                // the end.
                m.Position = 0;

                using (StreamReader sr = new StreamReader(m))
                {
                    serial = sr.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                success = false;
            }
        }
        // Runs whether or not the XML was produced, and passes onBeforeQuit on to each non-null
        // account.
        foreach (FAccountBase account in accounts)
        {
            if (account != null)
            {
                account.SaveGameData(onBeforeQuit);
            }
        }
        return success;
    }
}
