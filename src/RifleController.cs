/*
 * Spawns a bullet at the muzzle aimed at whatever the screen-centre ray hits, with slight random
 * scatter, plus a muzzle effect and sound. Damage is held here and copied into each bullet's
 * BulletController; Start must run before Fire so the AudioSource is cached.
 */
using UnityEngine;

public class RifleController : MonoBehaviour {
	public Transform prefabBullet;
	public Transform prefabFireEffect;
	public Transform BulletPos;
	public float bulletSpeed = 100.0f;
	
	private RaycastHit _hit;
	
	private float damage;
	
	public AudioClip soundFireEffect;
	private AudioSource aud;
	// Use this for initialization
	void Start () {
		aud = GetComponent<AudioSource> ();
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void Fire () {
		// Only colliders on layers 9 and 10 count as targets (mask value 1536).
		int layerMask = (1 << 10) | (1 << 9);
		Ray ray = Camera.main.ViewportPointToRay (new Vector3 (0.5f, 0.5f, 0)); 
		
		Vector3 targetPoint;
		
		if(Physics.Raycast(ray, out _hit, 50.0f, layerMask))
		{
			targetPoint = _hit.point;
		}
		else
		{
			// With no hit within 50 units, aim at a point 25 units along the ray.
			targetPoint = ray.GetPoint (25);
		}
		
				
		Vector3 dir = targetPoint - BulletPos.position;
		float distance = dir.magnitude;
		
		// scatter bullet track 
		Vector3 scatterTarget = BulletPos.position + dir.normalized * 5f +  Random.insideUnitSphere * 0.2f;
		// Jitter of up to 0.2 at 5 units out tilts the aim by at most about 2.3 degrees; the
		// result is rescaled to the original distance.
		Vector3 scatterTargetPoint = BulletPos.position + ( scatterTarget - BulletPos.position).normalized * distance;
		
		Transform bullet = Instantiate (prefabBullet, BulletPos.position, BulletPos.rotation);
		bullet.LookAt (scatterTargetPoint);
		bullet.GetComponent<Rigidbody>().velocity = bullet.forward * bulletSpeed;
		// Copied at spawn, so changing Damage affects only later shots.
		bullet.GetComponent<BulletController> ().Damage = damage;
		
		Transform fireEffect = Instantiate (prefabFireEffect, BulletPos.position, BulletPos.rotation);
		
		aud.PlayOneShot (soundFireEffect);
		
		// The effect is removed after 2 seconds.
		Destroy (fireEffect.gameObject, 2);
	}

	public float Damage {
		get {
			return damage;
		}
		set {
			damage = value;
		}
	}
}
