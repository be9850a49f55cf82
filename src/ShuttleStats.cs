/*
 * Shuttle version of Stats: notifies GameEventManager after every damage or heal, keeps the dummy
 * spider out of damage flashing, plays a klaxon below half health and, for two seconds after
 * damage, draws an arrow beside the health icon.
 */
using UnityEngine;

public class ShuttleStats : Stats {
	
	private Shuttle _shuttle;
	private Shuttle shuttle{
		get{
			if(!_shuttle){
				_shuttle = GetComponent<Shuttle>();
			}
			return _shuttle;
		}
	}
	
	public AudioSource damageWarningKlaxon;
	public Texture2D warningArrow;
	
	public AnimationCurve warningCurve;
	
	public override void Startup(){
		base.Startup();
		
		// excludes the spider geometry from damage flashing
		var l = new System.Collections.Generic.List<Renderer>(renderers);
		
		// The dummy spider's renderer is dropped from renderers, so it does not flash when the
		// shuttle takes damage.
		l.Remove(shuttle.dummySpiderGeo);
		
		renderers = l.ToArray();
		
		if(!damageWarningKlaxon.gameObject.activeSelf){
			damageWarningKlaxon.gameObject.SetActive(true);
		}
	}
	
	public override float Damage(Transform attacker, float amount, Vector3 location, Damageable.DamageType type, Collider colliderHit, Vector3? origin) {
		float r = base.Damage(attacker, amount, location, type, colliderHit, origin);
		
		GameEventManager.instance.OnShuttleChange(shuttle);
		
		return r;
	}
	
	public override void Heal(float amount, bool boosted) {
		base.Heal(amount, boosted);
		
		GameEventManager.instance.OnShuttleChange(shuttle);
	}
	
		
	public override void StatsUpdate(){
		base.StatsUpdate();
		
		if(!dead && !Level.instance.Ended() && !Level.instance.victoryAchieved && health < maxHealth / 2 && healthAssigned){
			// Volume is 0.25 at half health and rises linearly to 1.0 at zero; at quarter health
			// it is 0.25 + 1.5 * 0.25 = 0.625.
			damageWarningKlaxon.volume = 0.25f + 1.5f * (0.5f - health/maxHealth);
			
			if(!damageWarningKlaxon.isPlaying){
				damageWarningKlaxon.Play();
			}
		}else{
			if(damageWarningKlaxon.isPlaying){
				damageWarningKlaxon.Stop();
			}
		}
	}
	
		
	public override void _DrawHealthIcon(Rect r, float iconScale, float s){
		base._DrawHealthIcon(r, iconScale, s);
	
		// how long since damage taken?
		float damagecd = (Time.time - lastDamageTime);
		
		if(!healing && damagecd < 2){
			// healing means shuttle is full so skip
			Matrix4x4 matrixBackup = GUI.matrix;
			
			GUI.color = Color.white;
			
			Vector2 displacement = r.center - new Vector2(Screen.width/2f, Screen.height/2f);
			float angle = Mathf.Atan2(displacement.x, displacement.y); // in radians
			
			
			Rect r2 = r;
			// The arrow sits on the line from the screen centre through the icon, pushed outward
			// by one icon width and scaled by warningCurve over the two seconds; the saved GUI
			// matrix undoes the rotation afterwards.
			r2.center -= displacement.normalized * r.width * (1+warningCurve.Evaluate(damagecd) * 0.5f);
			
			GUIUtility.RotateAroundPivot(-angle * Mathf.Rad2Deg + 180, r2.center);
			GUI.DrawTexture(r2, warningArrow);
			GUI.matrix = matrixBackup;
		}
		
		
	}
	
	
}
