/*
 * Sizes and lays out a status bar. Each Setup overload first hides every item, then turns on the
 * requested ones, found by name or by display type. It adds their widths to a running length that
 * starts at baseSizeToAdd, and sets the main control's width to that length. RefreshLayout then
 * runs 0.1 s later. SetupTimer separately hands a timer to the first timer widget whose status
 * type matches.
 */
using UnityEngine;


public class FGUIStatusBar : MonoBehaviour {
	
	public FGUIStatusBarItem[] items;
	
	public dfControl mainControl;
	public dfPanelFlowLayout flowLayout;
	
	public float itemSpacing 		= 2;
	
	public float baseSizeToAdd;
	
	private float totalLength;
	
	public FGUITimer[] timers;
	
	void Start()
	{
		if(mainControl == null)		mainControl = GetComponent<dfControl>();
	}
	
	public void SetupTimer(FGUIStatusDisplayType tp,FTimer tm)
	{
		for(int i=0;i<timers.Length;i++)
		{
			if(timers[i].statusType == tp)
			{
				timers[i].TimerSetup(true,tm);	
				return;
			}
		}
	}
	
	public void Setup(string[] wItms)
	{
		// Example: baseSizeToAdd 10, itemSpacing 2 and two items of width 40 and 30 give 10 + 42 +
		// 32 = 84.
		totalLength		= 0 + baseSizeToAdd;
		
		ToggleAll(false);
		
		for(int i=0;i<wItms.Length;i++)
		{
			// Null or empty names are skipped, so blank slots cost no width.
			if(string.IsNullOrEmpty((wItms[i])))
				continue;
			
			FGUIStatusBarItem it = GetItem(wItms[i]);
			
			if(it != null)
			{
				it.Toggle(true);
				totalLength += it.GetWidth() + itemSpacing;
				
			}
		}
		
		if(mainControl != null)
			mainControl.Width = totalLength;
		
		Debug.Log("FGUIStatusBar totalLength " + totalLength + " items "+wItms);
		
		// Invoke finds RefreshLayout by its name string, so renaming that method silently breaks
		// this call.
		Invoke("RefreshLayout",0.1f);
	}
	
	
	public void Setup(FGUIStatusDisplayType[] wItms)
	{
		totalLength		= 0 + baseSizeToAdd;
		
		
		ToggleAll(false);
		
		for(int i=0;i<wItms.Length;i++)
		{
			FGUIStatusBarItem it = GetItem(wItms[i]);
			
			if(it!=null)
			{
				it.Toggle(true);
				
				// The z-order follows the position in the request. Unlike the string overload,
				// this one adds no itemSpacing.
				if(it.control != null)
					it.control.ZOrder  = i;
				
				totalLength += it.GetWidth();
				
			}
		}
		
		if(mainControl!=null)
			mainControl.Width = totalLength;
		
		Debug.LogWarning("FGUIStatusBar totalLength " + totalLength +" wItms.Length " + wItms.Length+"  "+ wItms);
		
		Invoke("RefreshLayout",0.1f);		
	}
	
	public virtual void ToggleAll(bool st)
	{
		if(items==null)
			return;
		
		for(int j=0;j<items.Length;j++)
		{
			items[j].Toggle(st);
		}
		
	}
	
	public FGUIStatusBarItem GetItem(FGUIStatusDisplayType tp)
	{
		if(items!=null)
		{
			for(int i=0;i<items.Length;i++)
			{
				// The first item of the matching type wins, and later duplicates are never
				// returned.
				if(items[i]!=null && items[i].type == tp)
				{
					return items[i];	
				}
			}
		}
		
		return null;
	}
	
	public FGUIStatusBarItem GetItem(string nm)
	{
		if(items!=null)
		{
			for(int i=0;i<items.Length;i++)
			{
				if(items[i]!=null && items[i].name == nm)
				{
					return items[i];	
				}
			}
		}
		
		return null;
	}
	
	public void RefreshLayout()
	{
		if(flowLayout!=null)
		{
			flowLayout.PerformLayout();
		}
		
		if(items!=null)
		{
			for(int i=0;i<items.Length;i++)
			{
				if(items[i]!=null && items[i].control!=null)
				{
					items[i].control.PerformLayout();
				}
			}
		}
	}
}
