/*
 * Collectible coin trigger that spins each frame, hides its renderers and reports its score to the
 * game mode when communicated, and can be restored with ResetTrigger. Its tunable fields and
 * transform can be captured into FCoinSerializedState, written out as XML, and applied back with
 * LoadFrom.
 */
using UnityEngine;
using System;

public class FCoin : FTrigger {
	
	[Serializable]
	[System.Xml.Serialization.XmlRoot("FCoinSerializedState")]
	public class FCoinSerializedState
	{
	    public float scoreToAdd;
	    public float rotSpeed ;
	    public Vector3 rotateVector ;
	    public bool isActive;
	    
	    public Vector3 position;
	    public Quaternion rotation;
	    
	    public string prefabName;
	    
	    
	    /// <summary>
	    /// XmlSerializer needs a public parameterless constructor to rebuild the object when
	    /// reading XML.
	    /// </summary>
	    public FCoinSerializedState()
	    {
	        
	    }
	    
	    public FCoinSerializedState(FCoin c)
	    {
	        scoreToAdd = c.scoreToAdd;
	        rotSpeed = c.rotSpeed;
	        rotateVector = c.rotateVector;
	        isActive = c.isActive;
	        
	        position = c.transform.position;
	        rotation = c.transform.rotation;
	        
	        // The GameObject name is stored, but LoadFrom does not read it back, so applying a
	        // state leaves the name unchanged.
	        prefabName = c.gameObject.name;
	    }
	}
	
	public FGameMode gameMode;
	public GameObject[] coinRenderers;
	
	public bool isActive;
	public float scoreToAdd = 1;
	public float rotSpeed = 1f;
	public Vector3 rotateVector = new Vector3(0,1,0);
	
	
	public void LoadFrom(FCoinSerializedState obj)
	{
		scoreToAdd = obj.scoreToAdd;
		rotSpeed = obj.rotSpeed;
		rotateVector = obj.rotateVector;
		isActive = obj.isActive;
		
		transform.position = obj.position;
		transform.rotation = obj.rotation;
	}
	
	public FCoinSerializedState ToSerializedState()
	{
		FCoinSerializedState retVal = new FCoinSerializedState(this);
		
		return retVal;
	}
	
	public string ToXMLString()
	{
		FCoinSerializedState sState = ToSerializedState();
		System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(FCoinSerializedState));
		using (System.IO.StringWriter writer = new System.IO.StringWriter())
		{
			serializer.Serialize(writer, sState);
			return writer.ToString();
		}
	}
	
	public override void ResetTrigger ()
	{
		base.ResetTrigger ();
		gameObject.SetActive(true);
		isActive = true;
		// Cancels any pending Invoke of TriggerDisable, so a disable queued before the reset does
		// not run afterwards.
		CancelInvoke("TriggerDisable");
		for (int i = 0; i < coinRenderers.Length; i++) {
			coinRenderers[i].SetActive(true);
		}
	}
	
	public void GameModeSetup(FGameMode gm)
	{
		gameMode = gm;
	}
	public void Update()
	{
		if(rotSpeed > 0)
		{
			// Rotate takes Euler degrees, so with rotSpeed 1 and rotateVector (0,1,0) the coin
			// turns 1 degree per second around its local Y axis. A rotSpeed of 0 or below stops
			// it.
			thisTransform.Rotate(rotateVector * (rotSpeed * Time.deltaTime));
		}
	}
	
	public override void Communicate (GameObject obj)
	{
		base.Communicate (obj);
		for (int i = 0; i < coinRenderers.Length; i++) {
			coinRenderers[i].SetActive(false);
			isActive = false;
		}
		// If no game mode was set through GameModeSetup, the coin still hides but no score is
		// added.
		if(gameMode != null)
		{
			gameMode.CoinCollected(scoreToAdd);
		}
		
	}
}
