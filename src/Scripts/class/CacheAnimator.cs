/*
 * Turns a cache toward a constantly spinning idle orientation until it is clicked, then toward a
 * fixed open orientation while the open animation and particle effect play once.
 */
using UnityEngine;

public class CacheAnimator : MonoBehaviour
{
	Transform idlePos;
	Transform openPos;
	Transform cachePos;
	Animator anim;
	ParticleSystem cacheFx;

	public string season;

	public bool activated = false;

	void Start()
	{
        // Child transforms are found by name; if one is missing, accessing .transform on the null
        // result throws.
        idlePos = transform.Find("idlePosition").transform;
        openPos = transform.Find("openPosition").transform;
        cachePos = transform.Find("cachePosition").transform;

        idlePos.rotation = Quaternion.Euler(Random.Range(-180, 180), Random.Range(-180, 180), Random.Range(-180, 180));

        // Only the season "default" wires up the animator and effect; other values leave them
        // null, so a click just turns the cache.
        if (season == "default")
        {
            anim = transform.Find("cachePosition").transform.Find("defaultcache").gameObject.GetComponent<Animator>();
            cacheFx = transform.Find("cachePosition").transform.Find("cacheFx").transform.Find("defaultcache").gameObject.GetComponent<ParticleSystem>();
        }
	}

	void Update()
	{
        idlePos.Rotate(20 * Time.deltaTime, 20 * Time.deltaTime, 20 * Time.deltaTime);

		if (!activated)
		{
			// Slerp with rate times deltaTime eases toward the target; the open pose uses twice
			// the rate.
			cachePos.rotation = Quaternion.Slerp(cachePos.rotation, idlePos.rotation, 1 * Time.deltaTime);
		}
		else
		{
			cachePos.rotation = Quaternion.Slerp(cachePos.rotation, openPos.rotation, 2 * Time.deltaTime);
		}
	}

	void OnMouseDown()
	{
		// activated only goes from false to true, so the animation and effect fire once.
		if (!activated)
		{
			if (anim != null)
				anim.SetTrigger("open");
			activated = true;
			if (cacheFx != null)
				cacheFx.Play();
		}
	}
}
