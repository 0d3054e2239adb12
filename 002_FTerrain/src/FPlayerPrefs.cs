/*
 * Stores and reads bools, ints, floats, strings and colors either in the current game-database
 * account or in Unity's PlayerPrefs. Each setter and getter has an overload that takes an offline
 * flag: when that flag is false it delegates to the other overload, and when it is true it goes
 * straight to PlayerPrefs. On the online path, a user-relative value goes to
 * FAccountsManager.sharedManager.CurrentAccount when the account reports CanSet or CanGet.
 * Otherwise it falls back to a PlayerPrefs key made of the account's UserID, a slash and the save
 * name. Getters check HasKey first and return a type default when the key is absent, and bools are
 * kept as ints and colors as slash-separated strings.
 */
using System;
using UnityEngine;
using LorsaVex;

/// <summary>
/// FPlayerPrefs usa PlayerPrefs di unity per gestire in locale una scrittura su disco a seconda della piattaforma, con l'aggiunta che se trova un account salvato sul gamedatabase
/// in automatico cerca li il save ( non in locale).
/// </summary>
public static class FPlayerPrefs
{
    public static string playerId = "localPlayer";

    /// <summary>
    /// Offline check: the account store is ignored and only PlayerPrefs is queried, with
    /// userRelative adding the UserID prefix, so a current account must exist for user-relative
    /// keys.
    /// </summary>
    public static bool HasKey(string saveName, bool userRelative, bool offline){
        if(!offline){
            return HasKey(saveName, userRelative);
        }
        
            if(userRelative){
                return PlayerPrefs.HasKey(FAccountsManager.sharedManager.CurrentAccount.UserID + "/" + saveName);
            }else{
                return PlayerPrefs.HasKey(saveName);
            }
    }

    /// <summary>
    /// With userRelative and a current account, only the account's String and Int entries are
    /// queried; without a manager or account, or when userRelative is false, the bare unprefixed
    /// PlayerPrefs key is checked.
    /// </summary>
    public static bool HasKey(string saveName, bool userRelative = true)
    {
        if (userRelative && FAccountsManager.sharedManager != null && FAccountsManager.sharedManager.CurrentAccount != null)
        {
            return FAccountsManager.sharedManager.CurrentAccount.HasKey(saveName, GDBValueType.String) || FAccountsManager.sharedManager.CurrentAccount.HasKey(saveName, GDBValueType.Int);
        }else{
            return PlayerPrefs.HasKey(saveName);
        }
    }
    
    /// <summary>
    /// Offline bool writes store 1 for true and 0 for false directly in PlayerPrefs, under the same
    /// keys the offline getters read.
    /// </summary>
    public static void SetBool(string saveName, bool vl, bool userRelative, bool offline, GameDatumMergeCondition mergeCondition = default(GameDatumMergeCondition)){
        if(!offline){
            SetBool(saveName, vl, userRelative, mergeCondition);
        }else{
            if(userRelative){
                PlayerPrefs.SetInt(FAccountsManager.sharedManager.CurrentAccount.UserID + "/" + saveName, (vl) ? 1 : 0);
            }else{
                PlayerPrefs.SetInt(saveName, (vl) ? 1 : 0);
            }
        }
    }

    /// <summary>
    /// A user-relative value goes to the account with its merge condition when CanSet is true, and
    /// otherwise to the UserID-prefixed PlayerPrefs key; a non-user-relative value uses the bare
    /// key.
    /// </summary>
    public static void SetBool(string saveName, bool vl, bool userRelative = true, GameDatumMergeCondition mergeCondition = default(GameDatumMergeCondition))
    {
        if (userRelative)
        {
            // Both branches read CurrentAccount, so a current account is required whenever
            // userRelative is true.
            if (FAccountsManager.sharedManager.CurrentAccount.CanSet)
            {
                FAccountsManager.sharedManager.CurrentAccount.SetBool(saveName, vl, mergeCondition);
            }
            else
            {
                PlayerPrefs.SetInt(FAccountsManager.sharedManager.CurrentAccount.UserID + "/" + saveName, (vl) ? 1 : 0);
            }
        }else{
            PlayerPrefs.SetInt(saveName, (vl) ? 1 : 0);
        }
    }

    public static void SetInt(string saveName, int vl, bool userRelative, bool offline, GameDatumMergeCondition mergeCondition = default(GameDatumMergeCondition)){
        if(!offline){
            SetInt(saveName, vl, userRelative, mergeCondition);
        }else{
            if(userRelative){
                PlayerPrefs.SetInt(FAccountsManager.sharedManager.CurrentAccount.UserID + "/" + saveName, vl);
            }else{
                PlayerPrefs.SetInt(saveName, vl);
            }
        }
    }
    
    /// <summary>
    /// Same routing as SetBool; the account's SetInt receives the merge condition.
    /// </summary>
    public static void SetInt(string saveName, int vl, bool userRelative = true, GameDatumMergeCondition mergeCondition = default(GameDatumMergeCondition))
    {
        if (userRelative)
        {
            if (FAccountsManager.sharedManager != null && FAccountsManager.sharedManager.CurrentAccount!=null &&FAccountsManager.sharedManager.CurrentAccount.CanSet)
            {
                FAccountsManager.sharedManager.CurrentAccount.SetInt(saveName, vl, mergeCondition);
            }
            else
            {
                PlayerPrefs.SetInt(FAccountsManager.sharedManager.CurrentAccount.UserID + "/" + saveName, vl);
            }
        }
        else
        {
            PlayerPrefs.SetInt(saveName, vl);
        }
    }
    
    public static void SetFloat(string saveName, float vl, bool userRelative, bool offline, GameDatumMergeCondition mergeCondition = default(GameDatumMergeCondition)){
        if(!offline){
            SetFloat(saveName, vl, userRelative, mergeCondition);
        }else{
            if(userRelative){
                PlayerPrefs.SetFloat(FAccountsManager.sharedManager.CurrentAccount.UserID + "/" + saveName, vl);
            }else{
                PlayerPrefs.SetFloat(saveName, vl);
            }
        }
    }

    public static void SetFloat(string saveName, float vl, bool userRelative = true, GameDatumMergeCondition mergeCondition = default(GameDatumMergeCondition))
    {
        if (userRelative)
        {
            if (FAccountsManager.sharedManager.CurrentAccount.CanSet)
            {
                FAccountsManager.sharedManager.CurrentAccount.SetFloat(saveName, vl, mergeCondition);
            }
            else
            {
                PlayerPrefs.SetFloat(FAccountsManager.sharedManager.CurrentAccount.UserID + "/" + saveName, vl);
            }
        }
        else
        {
            PlayerPrefs.SetFloat(saveName, vl);
        }
    }
    
    /// <summary>
    /// Strings carry no merge condition in either overload.
    /// </summary>
    public static void SetString(string saveName, string vl, bool userRelative, bool offline){
        if(!offline){
            SetString(saveName, vl, userRelative);
        }else{
            if(userRelative){
                PlayerPrefs.SetString(FAccountsManager.sharedManager.CurrentAccount.UserID + "/" + saveName, vl);
            }else{
                PlayerPrefs.SetString(saveName, vl);
            }
        }
    }

    /// <summary>
    /// userRelative has no default here, unlike the numeric setters.
    /// </summary>
    public static void SetString(string saveName, string vl, bool userRelative)
    {
        if (userRelative)
        {
            if (FAccountsManager.sharedManager.CurrentAccount.CanSet)
            {
                FAccountsManager.sharedManager.CurrentAccount.SetString(saveName, vl);
            }
            else
            {
                PlayerPrefs.SetString(FAccountsManager.sharedManager.CurrentAccount.UserID + "/" + saveName, vl);
            }
        }
        else
        {
            PlayerPrefs.SetString(saveName, vl);
        }
    }
   
    public static void SetColor(string saveName, Color cl, bool userRelative, bool offline){
        if(!offline){
            SetColor(saveName, cl, userRelative);
        }else{
            string temp = ConvertColorToString(cl);
            if (userRelative){
                PlayerPrefs.SetString(FAccountsManager.sharedManager.CurrentAccount.UserID + "/" + saveName, temp);
            }else{
                PlayerPrefs.SetString(saveName, temp);
            }
        }
    }
    
    /// <summary>
    /// Colors are converted to text first, so on the account they occupy a String entry, which
    /// HasKey recognises.
    /// </summary>
    public static void SetColor(string saveName, Color cl, bool userRelative)
    {
        string temp = ConvertColorToString(cl);
        if (userRelative)
        {
            if (FAccountsManager.sharedManager.CurrentAccount.CanSet)
            {
                FAccountsManager.sharedManager.CurrentAccount.SetString(saveName, temp);
            }
            else
            {
                PlayerPrefs.SetString(FAccountsManager.sharedManager.CurrentAccount.UserID + "/" + saveName, temp);
            }
        }
        else
        {
            PlayerPrefs.SetString(saveName, temp);
        }
    }

	/// <summary>
	/// Joins the channels with slashes in r, g, b, a order, so Color(1, 0.5, 0, 1) becomes
	/// "1/0.5/0/1"; the float text follows the current culture's number format, as does the parsing
	/// in ConvertStringToColor.
	/// </summary>
	public static string ConvertColorToString(Color cl){
		string temp = string.Empty;
		temp = temp + cl.r + "/" + cl.g + "/" + cl.b + "/" + cl.a;
		return temp;
	}
	
	/// <summary>
	/// Starts from white, so input that does not split into exactly four parts yields white, and
	/// each part that fails to parse keeps white's value of 1: "0.2/x/0.4/1" gives (0.2, 1, 0.4,
	/// 1).
	/// </summary>
	public static Color ConvertStringToColor(string vl){
		string[] splitted = vl.Split('/');
		Color temp = Color.white;
		if(splitted!=null && splitted.Length==4){
			float floatTemp = 0;
			if(float.TryParse(splitted[0],out floatTemp)){
				temp.r = floatTemp;
			}
			if(float.TryParse(splitted[1],out floatTemp)){
				temp.g = floatTemp;
			}
			if(float.TryParse(splitted[2],out floatTemp)){
				temp.b = floatTemp;
			}
			if(float.TryParse(splitted[3],out floatTemp)){
				temp.a = floatTemp;
			}
		}
		return temp;
	}
    
    /// <summary>
    /// Returns 0 when the key is missing; the offline path then reads the prefixed or bare
    /// PlayerPrefs key directly.
    /// </summary>
    public static int GetInt(string saveName, bool userRelative, bool offline){
        if(!HasKey(saveName, userRelative, offline)){
            return 0;
        }
        if(!offline){
            return GetInt(saveName, userRelative);
        }
        if (userRelative){
                return PlayerPrefs.GetInt(FAccountsManager.sharedManager.CurrentAccount.UserID + "/" + saveName);
            }else{
            return PlayerPrefs.GetInt(saveName);
        }
    }

    public static int GetInt(string saveName, bool userRelative = true)
    {
        int vl = 0;
        if (!HasKey(saveName, userRelative))
        {
            return 0;
        }
        if (userRelative)
        {
            if (FAccountsManager.sharedManager.CurrentAccount.CanGet)
            {
                // The default handed to the account getter is the 0 already held in vl.
                vl = FAccountsManager.sharedManager.CurrentAccount.GetInt(saveName, vl);
            }
            else
            {
               vl = PlayerPrefs.GetInt(FAccountsManager.sharedManager.CurrentAccount.UserID + "/" + saveName);
            }
        }
        else
        {
            vl = PlayerPrefs.GetInt(saveName);
        }

        return vl;
    }
    
    public static float GetFloat(string saveName, bool userRelative, bool offline){
        if(!HasKey(saveName, userRelative, offline)){
            return 0f;
        }
        if(!offline){
            return GetFloat(saveName, userRelative);
        }
        if (userRelative){
                return PlayerPrefs.GetFloat(FAccountsManager.sharedManager.CurrentAccount.UserID + "/" + saveName);
            }else{
            return PlayerPrefs.GetFloat(saveName);
        }
    }

    public static float GetFloat(string saveName, bool userRelative = true)
    {
        float vl = 0f;
        if (!HasKey(saveName, userRelative))
        {
            return 0f;
        }
        if (userRelative)
        {
            if (FAccountsManager.sharedManager.CurrentAccount.CanGet)
            {
                vl = FAccountsManager.sharedManager.CurrentAccount.GetFloat(saveName, vl);
            }
            else
            {
               vl = PlayerPrefs.GetFloat(FAccountsManager.sharedManager.CurrentAccount.UserID + "/" + saveName);
            }
        }
        else
        {
            vl = PlayerPrefs.GetFloat(saveName);
        }

        return vl;
    }
    
    /// <summary>
    /// A missing key reads as false.
    /// </summary>
    public static bool GetBool(string saveName, bool userRelative, bool offline){
        if(!HasKey(saveName, userRelative, offline)){
            return false;
        }
        if(!offline){
            return GetBool(saveName, userRelative);
        }
        if (userRelative){
                // Any stored int above zero reads as true, so a stored 5 returns true just like 1.
                return (PlayerPrefs.GetInt(FAccountsManager.sharedManager.CurrentAccount.UserID + "/" + saveName) > 0);
            }else{
            return (PlayerPrefs.GetInt(saveName) > 0);
        }
    }

    public static bool GetBool(string saveName, bool userRelative = true)
    {
        bool vl = false;
        if (!HasKey(saveName, userRelative))
        {
            return false;
        }
        if (userRelative)
        {
            if (FAccountsManager.sharedManager.CurrentAccount.CanGet)
            {
                vl = FAccountsManager.sharedManager.CurrentAccount.GetBool(saveName, vl);
            }
            else
            {
               vl = (PlayerPrefs.GetInt(FAccountsManager.sharedManager.CurrentAccount.UserID + "/" + saveName) > 0);
            }
        }
        else
        {
            vl = (PlayerPrefs.GetInt(saveName) > 0);
        }

        return vl;
    }
    
    /// <summary>
    /// Returns null rather than an empty string when the key is missing.
    /// </summary>
    public static string GetString(string saveName, bool userRelative, bool offline){
        if(!HasKey(saveName, userRelative, offline)){
            return null;
        }
        if(!offline){
            return GetString(saveName, userRelative);
        }
        if (userRelative){
                return PlayerPrefs.GetString(FAccountsManager.sharedManager.CurrentAccount.UserID + "/" + saveName);
            }else{
            return PlayerPrefs.GetString(saveName);
        }
    }

    public static string GetString(string saveName, bool userRelative)
    {
        // vl starts empty and serves as the account getter's default, but the missing-key case
        // returns null before it is used.
        string vl = string.Empty;
        if (!HasKey(saveName, userRelative))
        {
            return null;
        }
        if (userRelative)
        {
            if (FAccountsManager.sharedManager.CurrentAccount.CanGet)
            {
                vl = FAccountsManager.sharedManager.CurrentAccount.GetString(saveName, vl);
            }
            else
            {
               vl = PlayerPrefs.GetString(FAccountsManager.sharedManager.CurrentAccount.UserID + "/" + saveName);
            }
        }
        else
        {
            vl = PlayerPrefs.GetString(saveName);
        }

        return vl;
    }
    
    /// <summary>
    /// A missing key returns white, the same fallback ConvertStringToColor uses for unreadable
    /// text.
    /// </summary>
    public static Color GetColor(string saveName, bool userRelative, bool offline){
        if(!HasKey(saveName, userRelative, offline)){
            return Color.white;
        }
        if(!offline){
            return GetColor(saveName, userRelative);
        }
        if (userRelative){
            return ConvertStringToColor(PlayerPrefs.GetString(FAccountsManager.sharedManager.CurrentAccount.UserID + "/" + saveName));
        }else{
            return ConvertStringToColor(PlayerPrefs.GetString(saveName));
        }
            
    }
    
    public static Color GetColor(string saveName, bool userRelative)
    {
        Color vl = Color.white;
        if (!HasKey(saveName, userRelative))
        {
            return vl;
        }
        if (userRelative)
        {
            if (FAccountsManager.sharedManager.CurrentAccount.CanGet)
            {
                // The account getter receives a null default, and its result is then parsed as a
                // color string.
                string nullStr = null;
                vl = ConvertStringToColor(FAccountsManager.sharedManager.CurrentAccount.GetString(saveName, nullStr));
            }
            else
            {
                vl = ConvertStringToColor(PlayerPrefs.GetString(FAccountsManager.sharedManager.CurrentAccount.UserID + "/" + saveName));
            }
        }
        else
        {
            vl = ConvertStringToColor(PlayerPrefs.GetString(saveName));
        }

        return vl;
    }
}
