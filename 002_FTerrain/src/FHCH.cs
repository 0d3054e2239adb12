/*
 * Tracks a set of FHC collectibles and saves the collected indices as a comma list in FPlayerPrefs
 * under mainKeyName, restoring it on start and on login. Each collection recounts, logs progress
 * and a hint for an uncollected item, and fires onc once all are found. On login, ond fires if
 * everything had already been found.
 */
using UnityEngine;

public class FHCH : MonoBehaviour {
	
	public string mainKeyName;
	
	public FHC[] cns;
	
	public FGeneralObjMessageHandler onc;
	
	private bool cc;
	
	public FGeneralObjMessageHandler ond;
	
	private int tc;
	private bool eventsRegistered;
	
	public void StCns()
	{
		for (int i = 0; i < cns.Length; i++) 
		{
			cns[i].id = i;
			// Replaces each collectible's messages so that collecting it calls CNTr on this
			// object, with its index as the value.
			cns[i].messages.messages = new FGeneralObjMessage[1];
			cns[i].messages.messages[0] = new FGeneralObjMessage();
			
			cns[i].messages.messages[0].SetTarget(gameObject);
			cns[i].messages.messages[0].message = "CNTr";
			cns[i].messages.messages[0].messageType = FGeneralObjMessageType.Value;
			cns[i].messages.messages[0].commValue = i;
		}
	}
	
	public void CNTr(float idf)
	{
		SetKey();
		ChA();
		
		if(tc < cns.Length)
		{
			FConsole.LogGeneral("Collected "+tc+"/"+cns.Length);
			FMonoTools.FInvoke(DT, 2);
		}
		else
		{
			FConsole.LogGeneral("All Collected ! And now ?");
		}
	}
	
	void DT()
	{
		for (int i = 0; i < cns.Length; i++) 
		{
			
			if(!cns[i].trgd)
			{
				if(!string.IsNullOrEmpty(cns[i].tp))
				{
					FConsole.LogGeneral(cns[i].tp);
					// Logs only the first uncollected item that has a hint.
					return;
				}
			}
		}
	}
	
	void ChA()
	{
		tc = 0;
		for (int i = 0; i < cns.Length; i++) 
		{
			if(cns[i].trgd)
			{
				tc ++;
			}
		}
		// With an empty cns array tc is 0, which equals the length, so this counts as all found.
		if(tc>=cns.Length)
		{
			cc = true;
			Debug.LogError("ALL FOUND");
			
			onc.Communicate();
		}
	}
	
	void DisAll()
	{
		if(cns!=null)
		{
			for (int i = 0; i < cns.Length; i++) {
			
				cns[i].SetSt(false);
			}
		}
	}
	
	void GetKey()
	{
		string str=FPlayerPrefs.GetString(mainKeyName, true);
			
		DisAll();	
		
		if(!string.IsNullOrEmpty(str))
		{
			// A saved "0,2," splits into "0", "2" and an empty last entry. The empty entry fails
			// to parse and is only logged, and indices beyond cns are ignored.
			string[] ar=str.Split(new char[]{','});
			if(ar!=null)
			{
				if(ar.Length > 0)
				{
					for (int i = 0; i < ar.Length; i++) 
					{
						Debug.Log("ar["+i+"] "+ar[i]);
						int intv = 0;
						if(int.TryParse(ar[i], out intv))
						{
							if(intv<cns.Length)
							{
								cns[intv].SetSt(true);
							}
						}
						else
						{
							Debug.Log("PARSE FAILED ar["+i+"] "+ar[i]);
						}
						
					}
				}
			}
		}
		else
		{
			Debug.LogError("FHCH key is empty");	
		}
		ChA();
	}
	
	void SetKey()
	{
		string str=string.Empty;
		for (int i = 0; i < cns.Length; i++) 
		{
			if(cns[i].trgd)
			{
				str=str+string.Empty+cns[i].id+",";
			}
		}
		// When nothing has been collected, the stored value is left unchanged.
		if(!string.IsNullOrEmpty(str))
		{
			FPlayerPrefs.SetString(mainKeyName, str,true);
		}
	}
	
	private void RegisterEvents()
	{
		if (eventsRegistered) {
			return;
		}
		FLoginManager.evt_PlayerLoggedIn+= PLU;
		eventsRegistered = true;
	}
	
	private void DeRegisterEvents()
	{
		if (!eventsRegistered) {
			return;
		}
		FLoginManager.evt_PlayerLoggedIn-= PLU;
		eventsRegistered = false;
	}
	
	void Start () {
		RegisterEvents();
		ond.Setup();
		onc.Setup();
		GetKey();
	}
	
	void OnDestroy()
	{
		DeRegisterEvents();
	}
	
	void PLU()
	{
		if(cc)
		{
			ond.Communicate();
		}
		GetKey();
	}
}
