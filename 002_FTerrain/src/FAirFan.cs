/*
 * Animates a wind-area fan during play: it optionally sweeps the main body back and forth in yaw
 * between limits, and spins the blades at a speed scaled by the inherited force multiplier. Sound
 * starts once on the first active update, and CEnable/CDisable pair the base behaviour with the
 * flag that halts updates.
 */
using UnityEngine;

public class FAirFan : FDynamicWindArea {
	public float		rotSpeed		= 10f;
	public float		maxFanRotSpeed	= 720f;
	private Vector3		rotAxis			= new Vector3 ( 0, 1, 0 );
	public Vector3		fanRotAxis		= new Vector3 ( 0, 0, 1 );
	public Vector2		rotLimits		= new Vector2 ( -90f, 90f ); 
	public Transform	mainBody		;
	public Transform	fanTransform	;
	public bool			rotateMainBody;
	private Vector3		actualRot		;
	public bool			disabled		;
	
	// sound
	public FSound					sound;
	public FGeneralSoundEmitter		emitter;
	private bool					isSoundSetup;
	
	public void Update () {
		
		if ( !Application.isPlaying )				return;
		if ( disabled )								return;
		
		if ( !isSoundSetup ) soundSetup(); // this also plays the sound
		
		if ( rotateMainBody ) {
		
			mainBody.RotateAround ( mainBody.position, rotAxis, rotSpeed * Time.deltaTime );

			actualRot.y = mainBody.localEulerAngles.y;
			
			// Maps yaw from 0..360 to -180..180 so it can be compared with rotLimits; for example,
			// 270 becomes -90.
			if ( actualRot.y > 180 ) actualRot.y -= 360;
			if ( actualRot.y > 360 ) actualRot.y -= 360;
			
			// Reverses only while still moving toward the limit already passed, so the body does
			// not flip direction every frame once beyond it.
			if ( ( actualRot.y >= rotLimits.y && rotAxis.y * rotSpeed > 0 ) || ( actualRot.y <= rotLimits.x && rotAxis.y * rotSpeed < 0 ) ) {
			
				rotAxis *= -1;
				
			}
		}
		
		// Blade speed is proportional to forceMultiplier, so a multiplier of zero stops the
		// blades.
		fanTransform.RotateAround ( fanTransform.position, fanTransform.TransformDirection ( fanRotAxis ), maxFanRotSpeed * forceMultiplier * Time.deltaTime );

	}

	public override void CEnable() {
	
		base.CEnable ();
		
		disabled = false;
		
	}

	public void CDisable() {
	
		base.CDisable ();
		
		disabled = true;
		
	}
	
	private void soundSetup ( ) {
		
		if ( emitter != null ) {
			
			emitter.Play ( sound );
			
		}
		
		isSoundSetup = true;
		
	}

}
