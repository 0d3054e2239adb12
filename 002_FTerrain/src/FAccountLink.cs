/*
 * Stores a link to an account as a user ID and connection type, which are the only fields that get
 * serialized. The account object is looked up lazily in the shared manager's pool for that
 * connection type and cached.
 */
using System;
using System.Xml.Serialization;

/// <summary>
/// Account Link
/// </summary>
[System.Serializable]
public sealed class FAccountLink
{
    public string userID;
    public FAccountsManager.ConnStatus connectionType;
    #region private
    private FAccountBase m_Value;
    #endregion

    #region public
    [XmlIgnore]
    public FAccountBase owner;

    public FAccountLink()
    {
        userID = string.Empty;
        connectionType = FAccountsManager.ConnStatus.Unknown;
        owner = null;
    }

    [XmlIgnore]
    public FAccountBase Value
    {
        get
        {
            if (m_Value == null)
            {
                // The lookup runs only when both keys are set. If it finds nothing, the cache
                // stays null and the search repeats on every get.
                if (userID != string.Empty &&
                connectionType != default(FAccountsManager.ConnStatus))
                    m_Value = FAccountsManager.sharedManager.GetAccountPool(connectionType).Find(acc => acc != null && acc.UserID.CompareTo(userID) == 0);
            }
            return m_Value;
        }

        set
        {
            // Assigning an account copies its ID and type into the serialized keys, so a reloaded
            // link resolves to the same account. Assigning null clears both keys.
            if (value != null)
            {
                userID = value.UserID;
                connectionType = value.ConnectionType;

            }
            else
            {
                userID = string.Empty;
                connectionType = FAccountsManager.ConnStatus.Unknown;
            }

            m_Value = value;
        }
    }

    /// <summary>
    /// The Shadow Account
    /// </summary>
    [XmlIgnore]
    public FAccountShadow ShadowAccount
    {
        // Null when nothing resolves or the account is another subtype.
        get { return Value as FAccountShadow; }
    }

    /// <summary>
    /// The Online Account
    /// </summary>
    [XmlIgnore]
    public FAccount OnlineAccount
    {
        get { return Value as FAccount; }
    }
    #endregion
}
