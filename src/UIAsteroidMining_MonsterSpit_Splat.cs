/*
 * Fades the image alpha linearly from its starting value to zero over a random time between
 * fadeMinSeconds and fadeMaxSeconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIAsteroidMining_MonsterSpit_Splat : MonoBehaviour
{
	[SerializeField]
	private Image image;

	[SerializeField]
	private float fadeMinSeconds = 5f;

	[SerializeField]
	private float fadeMaxSeconds = 9f;

	private float secondsTillFaded;

	private float startFade;

	private float time;

	private void Awake()
	{
		secondsTillFaded = Random.Range(fadeMinSeconds, fadeMaxSeconds);
		startFade = image.color.a;
		time = Time.time;
	}

	private void Update()
	{
		// With 6 seconds to fade, 3 seconds in gives 0.5 and half the starting alpha; Lerp clamps
		// past 1, so alpha stays at zero.
		float progress = (Time.time - time) / secondsTillFaded;
		Color color = image.color;
		color.a = Mathf.Lerp(startFade, 0f, progress);
		image.color = color;
	}
}
