// Stand-in for the iTween plug-in (not the plug-in itself): only MoveTo, which moves an object to a
// position over a time.
using UnityEngine;

public class iTween : MonoBehaviour
{
	private Vector3 from;

	private Vector3 to;

	private float startTime;

	private float time;

	public static void MoveTo(GameObject target, Vector3 position, float time)
	{
		iTween tween = target.AddComponent<iTween>();
		tween.from = target.transform.position;
		tween.to = position;
		tween.startTime = Time.time;
		tween.time = time;
	}

	private void Update()
	{
		float t = (Time.time - startTime)/time;
		transform.position = Vector3.Lerp(from, to, t);
		enabled = t < 1f;
	}
}
