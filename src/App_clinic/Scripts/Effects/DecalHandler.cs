using UnityEngine;

public class DecalHandler : MonoBehaviour {
	
	public float time;
	public float FadeOutTime = 5f;
	public float directionBlending = 0.5f;
	Material material;
	Projector proj;
	Shader shader;
	Material TempMaterial;
	
	float OneProcent;
	float CurrentTime;
	float currentValue = 1f;
	
	void Start(){		
		// store the component for better performance
		proj = gameObject.GetComponent<Projector>();
		// make a forward ray to collide with the geometry
		Ray r = new Ray(transform.position, transform.forward);
		RaycastHit hit; // storing data
		
		if(Physics.Raycast(r, out hit)){ // if there is a hit with physical geometry
			
			// Destroy is deferred, so the rest of Start still runs for this object.
			if(hit.collider.tag == "Player") {
				Destroy(gameObject);
			} else {					
				transform.parent = hit.transform; // parenting
				// Lifetime matches the end of the fade: FadeOutTime of holding plus time of
				// fading.
				Destroy(gameObject, FadeOutTime + time); // auto destroy
			}						
			// quaternion magic to correctly face the rotation of the decal
			// http://en.wikipedia.org/wiki/Slerp http://en.wikipedia.org/wiki/Quaternion
			Quaternion rot1 = Quaternion.LookRotation(-hit.normal, transform.up);
			Quaternion rot = Quaternion.Slerp(transform.rotation, rot1, directionBlending);
			// the rotation calulated on top is only local to the world so we set it to our transform
			transform.rotation = rot;			
		}
	
		material = proj.material;
		shader = material.shader;
		// Fade rate per second. With time = 2 the value drops by 0.5 each second and reaches zero
		// two seconds after FadeOutTime.
		OneProcent = 1f / time;
		
		// Creating the temp material for clones
		TempMaterial = new Material(shader);
		// Copy all the properties from the source material
		TempMaterial.CopyPropertiesFromMaterial(material);		
		TempMaterial.SetFloat("_FadeOutValue", 1f);
		
		proj.material = TempMaterial;
	}
	
	void Update(){
	    CurrentTime += 1f * Time.deltaTime;			
		if(CurrentTime >= FadeOutTime){
			currentValue -= OneProcent * Time.deltaTime;
            if(currentValue <= 0f) { 
				currentValue = 0f; 
			}						
			TempMaterial.SetFloat("_FadeOutValue", currentValue);			
		}		
	}	
}
