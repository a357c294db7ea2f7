using UnityEngine;

public class ParticleLockedRoll : MonoBehaviour {	  
	ParticleSystem Ps;
	ParticleSystem.Particle[] particles;
	float lastRotation;
	
	// Use this for initialization
	void Start () {
	   Ps = transform.gameObject.GetComponent<ParticleSystem>();
	}
	
	// Update is called once per frame
	void LateUpdate () {
		InitializeIfneeded();

		// GetParticles is allocation free because we reuse the particles buffer between updates
		int numParticlesAlive = Ps.GetParticles(particles);
		
		if (Camera.main == null){
		   return;
		}

		float currentBillboardCameraRotation = Camera.main.transform.rotation.eulerAngles.z;
		float differenceRotation = currentBillboardCameraRotation - lastRotation;
				
		// An unchanged roll skips SetParticles entirely.
		if(lastRotation == currentBillboardCameraRotation){
		   return;
		}

		// Change only the particles that are alive
		for (int i = 0; i < numParticlesAlive; i++) {
		    // Adds the camera's roll change to each live particle. A wrap from 359 to 1 gives
		    // -358, which looks the same as +2.
		    particles[i].rotation += differenceRotation;
		}		               
		lastRotation = currentBillboardCameraRotation;
		
		// Apply the particle changes to the particle system
		Ps.SetParticles(particles, numParticlesAlive);
	}	
	
	void InitializeIfneeded () {	
		// The buffer is reallocated only when it is too small for maxParticles.
		if (particles == null || particles.Length < Ps.maxParticles) { 
			particles = new ParticleSystem.Particle[Ps.maxParticles];
		}			
	}    
}
