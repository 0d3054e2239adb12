/*
 * Drives one global wind that eases each frame toward a target speed and direction, with optional
 * random gusts. The result is published through static fields and a throttled "_Wind" shader
 * global. The static methods forward to the instance stored in _instance during Awake, and return
 * zero or do nothing when there is none. Speeds are held in m/s in windSpeed_ms and
 * maxWindSpeedMs, scaled by FUnitConverter.scale_factor into windSpeed and maxWindSpeed, and
 * written back in the settings' own unit. Wind at a point comes from the first static area that
 * contains it plus every dynamic area that contains it.
 */
using UnityEngine;
using System.Collections.Generic;

public class WeatherController : MonoBehaviour
{			 
	public static float actualWindSpeedNormalized;
		
	public static Vector3 actualWind = Vector3.zero;
	public static float normalizedWindSpeed = 0;
	public static Vector4 renderWind = Vector4.zero;
	public static Vector3 actualWindDirection = Vector3.zero;
		

	#region Static Methods
	public static void SetWind (WindSettings windst)
	{
		if (_instance != null)
		{
			_instance.SetupWind (windst);
		}
	}
	
	
	public static Vector3 GetWind ()
	{
		return actualWind;
	}
	
	public static Vector3 GetWind (Vector3 position)
	{
		if (_instance == null)
		{
			return Vector3.zero;
		}
		
		return _instance.GetWindAtPosition (position);
	}
	
	public static float MaxWindSpeed ()
	{
		if (_instance != null)
		{
			return _instance.maxWindSpeed;
		}
		
		return 0;
	}
	 
	
	
	/// <summary>
	/// Clamps the value to the range 0 to the maximum, then divides by the maximum. With a maximum
	/// of 20, an input of 5 gives 0.25 and 30 gives 1; no instance or a zero maximum gives 0.
	/// </summary>
	public static float NormalizeWindmagnitude (float aM)
	{
		if (_instance != null)
		{
			aM = Mathf.Clamp (aM, 0, _instance.maxWindSpeed);
			
			if (aM != 0)
			{
				if (_instance.maxWindSpeed > 0)
				{
					return aM / _instance.maxWindSpeed;
				} else
				{
					return 0;
				}
			} else
			{
				return 0;
			}
			
		} else
		{
			return 0;
		}
	}
	
	
	
	public static float GetWindSpeed (SpeedUnits unit)
	{
		if (_instance != null)
		{
			return _instance._GetWindSpeed (unit);
		}
		
		return 0;
	}
	
	//Default wind speed in m/s 
	public static void SetWindSpeed (float vl)
	{
		if (_instance != null)
		{
			_instance._SetWindSpeed (vl);
		}
	}
	 
	public static void SetMaxWindSpeed (float vl)
	{
		if (_instance != null)
		{
			_instance._SetMaxWindSpeed (vl);
		}
	}
	#endregion
	
	

	/// <summary>
	/// _instance is assigned before SetupWind runs, because SetupWind sets speeds through the
	/// static wrappers, which do nothing while _instance is null.
	/// </summary>
	public void Awake ()
	{
		_instance = this;
		GameController.weatherController = this;
		
		maxWindSpeed = maxWindSpeedMs * FUnitConverter.scale_factor;
		
		SetupWind ();
		 
	}

	
	
	//Update Wind
	public void SetupWind (WindSettings settings)
	{
		// Dynamic area forces are applied even when useDefault is set; only the rest of the
		// settings is skipped.
		if (settings.dynamicWindAreaSettings != null)
		{
			if (settings.dynamicWindAreaSettings.Length > 0)
			{
				DynamicWindSetup (settings.dynamicWindAreaSettings);
			}
		}
		
		if (settings.useDefault)
		{
			return;
		}
		
		windSettings = settings;
		
		SetupWind ();
	}
	
	public void SetupWind ()
	{
		// Both speeds are converted from the settings' unit to m/s, then stored through
		// _SetWindSpeed and _SetMaxWindSpeed.
		SetWindSpeed(  FUnitConverter.GeneralSpeedConvertToMs(windSettings.windSpeed, windSettings.speedUnit ) );
		SetMaxWindSpeed( FUnitConverter.GeneralSpeedConvertToMs(windSettings.maxWindSpeed , windSettings.speedUnit ));
		
		// windTransform's forward becomes the target direction; the yaw is the configured
		// direction minus 180, so 15 gives -165 degrees.
		Vector3 rot = new Vector3 (0, windSettings.windDirection - 180, 0);
		windTransform.rotation = Quaternion.Euler (rot);
		// Variability scales the maximum variations, so the default 0.1 turns (5, 90, 5) into
		// (0.5, 9, 0.5).
		directionRandom_v = maxRandomRotVariation * windSettings.windDirectionVariability;
		speedRandom_intensity = maxWindSpeedRandomVariation * windSettings.windSpeedVariability;
		
		DynamicWindSetup (windSettings.dynamicWindAreaSettings);
	}
	 
	public void _SetWindSpeed (float wanted)
	{ 
		// Stores the value back in the settings' unit so a later SetupWind reproduces it instead
		// of reverting it.
		windSettings.windSpeed = FUnitConverter.GeneralSpeedConvertFromMs (wanted, windSettings.speedUnit);
		windSpeed_ms = wanted;
		windSpeed = windSpeed_ms * FUnitConverter.scale_factor;
	}
	
	
	public void _SetMaxWindSpeed (float wanted)
	{ 
		windSettings.maxWindSpeed = FUnitConverter.GeneralSpeedConvertFromMs (wanted, windSettings.speedUnit);
		maxWindSpeedMs = wanted;
		maxWindSpeed = maxWindSpeedMs * FUnitConverter.scale_factor;
	}
	
	
	public float _GetWindSpeed (SpeedUnits unit)
	{
		return FUnitConverter.ConvertFromUnitToSpeed (actualWindSpeed, unit);
	}
	
	
	public void  OnDestroy ()
	{
		// Clears the GameController reference only when it still points here, so a controller that
		// registered later stays in place.
		if (GameController.weatherController == this)
		{
			GameController.weatherController = null;
		}
		
		if (dynamicWindAreas != null)
		{
			for (int i = 0; i < dynamicWindAreas.Count; i++)
			{
				dynamicWindAreas [i] = null; //Dereference
			}
		}
		dynamicWindAreas = null;

	}
	
	
	public void Update ()
	{
		if (update == false)
		{
			return;
		}
		
		if (windTransform == null)
		{
			return;
		}
		
		ProcessWind ();//Update wind
	}
	
	public void ProcessWind ()
	{
		// The wanted direction and the lerp speed are reset from windTransform and lerpSpeed every
		// frame. As a result, random offsets from WindRandomUpdate last only for the frame its
		// timer fires, while the wanted speed persists until the next random draw.
		wantedWindDirection = windTransform.forward;
		
		deltaTime = Time.deltaTime;
		
		windSpeed = windSpeed_ms * FUnitConverter.scale_factor; // Update conv	m/s-mile/h or m/s - km/h
		
		actualLerpSpeed = lerpSpeed;
		
		if (randomUpdate == true)
		{
			WindRandomUpdate ();
		} else
		{
			// Without random updates the target is the set speed, without gusts.
			wantedWindSpeed = windSpeed;
		}
		 
		 //interpolate actual and wanted 
		actualWindSpeed = Mathf.Lerp (actualWindSpeed, wantedWindSpeed, 
			actualLerpSpeed * deltaTime);
					
		 
		// The lerp factor is actualLerpSpeed times the frame time, which Mathf.Lerp clamps to 1.
		// With lerpSpeed 2 at 0.02 s per frame, the speed closes 4% of the gap each frame; the
		// result is then capped at maxWindSpeed.
		if (actualWindSpeed > maxWindSpeed)
		{
			//Over max wind speed
			actualWindSpeed = maxWindSpeed;
		}
		
		// Direction components are eased separately, so the vector can shorten while turning; it
		// is normalized only when tmpWind is built.
		actualWindDirection.x = Mathf.Lerp (actualWindDirection.x, wantedWindDirection.x, actualLerpSpeed * deltaTime);
		actualWindDirection.y = Mathf.Lerp (actualWindDirection.y, wantedWindDirection.y, actualLerpSpeed * deltaTime);
		actualWindDirection.z = Mathf.Lerp (actualWindDirection.z, wantedWindDirection.z, actualLerpSpeed * deltaTime);
		 
		 
		actualWindSpeedNormalized = actualWindSpeed / maxWindSpeed;
		normalizedWindSpeed = actualWindSpeedNormalized;
		
		tmpWind = actualWindDirection.normalized * actualWindSpeed;
		actualWind = tmpWind;  
		// Dividing the scale factor back out gives the same wind in m/s.
		actualWindMs = tmpWind * (1 / FUnitConverter.scale_factor);
		
		// nextShaderUpdateTime starts at 0, so the first frame with positive time pushes the
		// global, and after that it is pushed at most once per shaderUpdateFrequency seconds.
		if (Time.time > nextShaderUpdateTime)
		{
			nextShaderUpdateTime = Time.time + shaderUpdateFrequency; 
			// The xyz part is the wind direction scaled by the normalized speed and the global
			// multiplier, so half of maximum speed with a multiplier of 0.3 gives a length of
			// 0.15; w carries bendFactor.
			renderWind = actualWind.normalized * actualWindSpeedNormalized * generalShaderWindMultiplier;
			
			renderWind.w = bendFactor;
			Shader.SetGlobalVector ("_Wind", renderWind);
		}
		
	}
	
	public void WindRandomUpdate ()
	{
		if (Time.time >= nextRandomUpdateTime)
		{
			// With a variation of 0.5, the lerp speed lands between 0.25 and 0.75.
			actualLerpSpeed = randomLerpSpeed_variation + randomLerpSpeed_variation * Random.Range (-randomLerpSpeed_variation, randomLerpSpeed_variation);
			// The integer Random.Range(0, 2) yields 0 or 1, so with a frequency of 3 the next draw
			// comes after somewhere between 2 and 6 seconds.
			nextRandomUpdateTime = Time.time + Random.Range (randomUpdateFrequency - Random.Range (0, 2), randomUpdateFrequency + Random.Range (0.0f, randomUpdateFrequency));
			// The target speed differs from windSpeed by at most speedRandom_intensity as a
			// fraction; an intensity of 0.5 around 7 gives 3.5 to 10.5.
			wantedWindSpeed = windSpeed + windSpeed * Random.Range (-speedRandom_intensity, speedRandom_intensity);
			// Each component shifts by its variation times a draw within plus or minus that
			// variation, so by at most the square of the variation.
			wantedWindDirection.x = wantedWindDirection.x + directionRandom_v.x * Random.Range (-directionRandom_v.x, directionRandom_v.x);
			wantedWindDirection.y = wantedWindDirection.y + directionRandom_v.y * Random.Range (-directionRandom_v.y, directionRandom_v.y);
			wantedWindDirection.z = wantedWindDirection.z + directionRandom_v.z * Random.Range (-directionRandom_v.z, directionRandom_v.z);
		}
	}
	 
	/// <summary>
	/// Only the first static area containing the point counts, and it scales the global wind by its
	/// intensity. Every dynamic area containing the point then adds its own wind; a point outside
	/// all areas gets zero.
	/// </summary>
	public Vector3 GetWindAtPosition (Vector3 pos)
	{
		int i = 0;
		resultWind = Vector3.zero;
		
		if (windAreas != null)
		{
			for (i = 0; i < windAreas.Length; i++)
			{
				if (windAreas [i].IsInArea (pos))
				{
					resultWind = actualWind * windAreas [i].GetWindIntensityAtPosition (pos);
					break;
				}
			}
		}
		
		if (dynamicWindAreas != null)
		{
			for (i = 0; i < dynamicWindAreas.Count; i++)
			{
				if (dynamicWindAreas [i] != null)
				{
					if (dynamicWindAreas [i].IsInArea (pos))
					{
						resultWind += dynamicWindAreas [i].GetWind (pos); 
					}
				}
			}
		}
		
		return resultWind;
	}
	
	#region Dynamic WindObject Functions
	/// <summary>
	/// The list is created on first use, and an area already in it is not added twice.
	/// </summary>
	public void RegisterDynamicWindArea (FDynamicWindArea area)
	{
		if (dynamicWindAreas == null)
		{
			dynamicWindAreas = new List<FDynamicWindArea>();
		}
		
		if (dynamicWindAreas.Contains (area) == false)
		{
			dynamicWindAreas.Add (area);
		}
		
	}
	
	public void DeRegisterDynamicWindArea (FDynamicWindArea area)
	{
		if (dynamicWindAreas != null)
		{
			if (dynamicWindAreas.Contains (area) == true)
			{
				dynamicWindAreas.Remove (area);
			}
		}
		
	}
	
	//set dynamic wind setup
	public void DynamicWindSetup (FGeneralSettingObj[] settings)
	{
		if (settings == null)
		{
			return;
		}
		
		if (settings.Length == 0)
		{
			return;
		}
		
		// Every area whose name equals a setting's name gets that setting's force; when two
		// settings share a name, the later one wins.
		for (int i = 0; i < settings.Length; i++)
		{
			for (int j = 0; j < dynamicWindAreas.Count; j++)
			{
				if (dynamicWindAreas [j] != null)
				{
					if (dynamicWindAreas [j].name == settings [i].name)
					{
						dynamicWindAreas [j].SetForce (settings [i].value);
					}
					
				}
			}
		}
	}
	
	public void DynamicWindReset ()
	{
		for (int i = 0; i < dynamicWindAreas.Count; i++)
		{
			if (dynamicWindAreas [i] != null)
			{
				dynamicWindAreas [i].CReset ();
			}
		}
	}
	
	#endregion
	
	#region Data Structures
	
	/// <summary>
	///General wind settings to be shared between local and global
	///settings in the foliage browser. 
	/// </summary>
	[System.Serializable]
	public class WindSettings
	{ 	
		//all this values are based on the speedUnit
		public bool useDefault = true;
		public float windSpeed = 7;
		public float windDirection = 15;
		public float windDirectionVariability = 0.1f;
		public float windSpeedVariability = 0.5f;
		public float maxWindSpeed = 20;
		
		public SpeedUnits speedUnit;
		
		public FGeneralSettingObj[] dynamicWindAreaSettings;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="WindSettings"/> class.
		/// </summary>
		public WindSettings ()
		{
			dynamicWindAreaSettings = new FGeneralSettingObj[0];
		}
		
		/// <summary>
		/// Builds a new array of new FGeneralSettingObj entries from the source's, so the two
		/// settings objects do not share that array.
		/// </summary>
		public WindSettings (WindSettings or)
		{
			
			useDefault = or.useDefault;
			speedUnit = or.speedUnit;
			windSpeed = or.windSpeed;
			windDirection = or.windDirection;
			windDirectionVariability = or.windDirectionVariability;
			windSpeedVariability = or.windSpeedVariability;
			maxWindSpeed = or.maxWindSpeed;
			
			dynamicWindAreaSettings = new FGeneralSettingObj[or.dynamicWindAreaSettings.Length];
			
			for (int i = 0; i < dynamicWindAreaSettings.Length; i++)
			{
				dynamicWindAreaSettings [i] = new FGeneralSettingObj (or.dynamicWindAreaSettings [i]);
			}
			
		}
		
		/// <summary>
		/// Expects, separated by slashes and in the order ToString writes them: unit number, speed,
		/// direction, direction variability, speed variability and max speed. A field that fails to
		/// parse becomes 0, and fewer than six parts throws on indexing. useDefault stays true and
		/// dynamicWindAreaSettings stays null.
		/// </summary>
		public WindSettings (string st)
		{
			string[] splits = st.Split ('/');
			int speedM = 0;
			int.TryParse (splits [0], out speedM);
			speedUnit = (SpeedUnits)speedM;
			float read = 0;
			
			float.TryParse (splits [1], out read);
			windSpeed = read;
			
			float.TryParse (splits [2], out read);
			windDirection = read;
			
			float.TryParse (splits [3], out read);
			windDirectionVariability = read;
			
			float.TryParse (splits [4], out read);
			windSpeedVariability = read;
			
			float.TryParse (splits [5], out read);
			maxWindSpeed = read;
			
		}
		
		/// <summary>
		/// Leaves out useDefault and the dynamic area settings, so those do not survive a round
		/// trip through the string constructor.
		/// </summary>
		public string ToString ()
		{
			string st = string.Empty;
			
			st = st + ((int)speedUnit) + "/" 
			+ windSpeed + "/" 
			+ windDirection + "/" 
			+ windDirectionVariability + "/" 
			+ windSpeedVariability + "/" 
			+ maxWindSpeed;
			
			return st;
		}	
		 
	}
	
	#endregion
	
	public float bendFactor = 0.05f;		//leaf bending speed factor sent to shader
	
	//Wind holder
	public Transform windTransform;
	
	Vector3 trDir;
	
	public WindSettings windSettings;
					
	public float windSpeed;				//in meters per second;
	/// <summary>
	/// Source value for windSpeed, which ProcessWind recomputes from it each frame.
	/// </summary>
	public float windSpeed_ms;			//Target - in meters per second;
	 

	public float speedRandom_intensity;	//Actual - in meters per second;
	public float maxWindSpeedRandomVariation;
	
	public Vector3 maxRandomRotVariation = new Vector3 (5.0f, 90.0f, 5.0f);	//5 graduses on X and Z and 90 deg on Y
	Vector3 directionRandom_v;
		
	/// <summary>
	/// Equals maxWindSpeedMs times FUnitConverter.scale_factor; it caps actualWindSpeed and is the
	/// divisor for the normalized speed.
	/// </summary>
	public float maxWindSpeed;		//target
	public float maxWindSpeedMs;

	public bool update;

	public bool randomUpdate;					//Update random winds
	public float randomUpdateFrequency;			//Random updategrequency	
	public float shaderUpdateFrequency;			//Update shader
	
	public float randomLerpSpeed_variation;
	
	public float actualWindSpeed;	//actual windspeed which is lerped from wind and target windSpeed;
	 
	public float lerpSpeed;
	
	public float actualLerpSpeed;
	 
	//Internal variables for speed and wind direction 
	float actualRandom_lerpSpeed;
	Vector3 wRandomVector ;
	float wRandomSpeed ;
	  
	public float generalShaderWindMultiplier = 0.3f;			//Change this to increase wind strength - for all foliage
	//if this is too strong, you can reduce generalShaderWindMultiplier or/and maxwind speed
	  	
	public static WeatherController _instance;
	
	protected Vector3 tmpWind;
	
	public FWindArea[] windAreas;
	public List<FDynamicWindArea> dynamicWindAreas;
	   
	float deltaTime ;
	
	public Vector3 actualWindMs;
	 
	Vector3 wantedWindDirection;
	
	float wantedWindSpeed;
	
	//Internal update counters
	float nextShaderUpdateTime;
	/// <summary>
	/// Time after which WindRandomUpdate next draws new targets; it starts at 0, so the first draw
	/// happens at once.
	/// </summary>
	float nextRandomUpdateTime;
	
	Vector3 resultWind;
	 
}
