/*
 * A single animated ore result card. Show(data) sets the money text, picks the gem sprite whose
 * prefab references include the result's guid, then fires the tIn trigger. The animation event
 * Animation_OnDisplayIn raises onDisplayIn, and Hide fires tOut once until the next Show.
 */
using FMODUnity;
using System;
using UnityEngine.AddressableAssets;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIAsteroidMining_OreDisplay : UIElement
{
	[Serializable]
	internal struct SpaceMineOreSprite
	{
		public UnityEngine.AddressableAssets.AssetReference[] oreDynamicObjectPrefabs;

		public Sprite sprite;
	}

	[SerializeField]
	[EventRef]
	private string addMineSound = "event:/UI/UI_Add_To_MineTotal";

	[SerializeField]
	private TextMeshProUGUI valueText;

	[SerializeField]
	private Image gemImage;

	[SerializeField]
	private SpaceMineOreSprite[] mineOreSprites;

	public Action<UIAsteroidMining_OreDisplay> onDisplayIn;

	private bool bIsHiding;

	private Animator animator;

	private AsteroidJobDataSuccessOre successData;

	protected override void Awake()
	{
		base.Awake();
		animator = base.GetComponent<Animator>();
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		if (animator)
		{
			// With keepAnimatorStateOnDisable set, the animator keeps its parameters while
			// disabled, so the tIn trigger set here is still set when the object is enabled again.
			animator.keepAnimatorStateOnDisable = true;
			animator.SetTrigger("tIn");
		}
	}

	internal void Show(AsteroidJobDataSuccessOre successData)
	{
		this.successData = successData;
		if (valueText)
		{
			((Component)valueText).gameObject.SetActive(successData.money > 0);
			((TMP_Text)valueText).text = successData.money.ToString();
		}
		if (mineOreSprites != null)
		{
			// If no entry matches, Array.Find returns a default struct, whose sprite is null.
			SpaceMineOreSprite oreSprite = Array.Find(mineOreSprites, delegate(SpaceMineOreSprite x)
			{
				return Array.FindIndex(x.oreDynamicObjectPrefabs, delegate(UnityEngine.AddressableAssets.AssetReference prefab)
				{
					// A reference whose AssetGUID does not parse as a Guid counts as no match.
					if (!Guid.TryParse(prefab.AssetGUID, out var result))
					{
						return false;
					}
					return result == successData.oreDynamicObjectPrefabGuid;
				}) >= 0;
			});
			if (gemImage)
			{
				gemImage.sprite = oreSprite.sprite;
			}
		}
		Show();
	}

	public void PlaySound()
	{
        RuntimeManager.PlayOneShot(addMineSound);
	}

	public override void Show()
	{
		base.Show();
		bIsHiding = false;
		if (animator)
		{
			animator.keepAnimatorStateOnDisable = true;
			animator.SetTrigger("tIn");
		}
	}

	public override void Hide()
	{
		// Repeated Hide calls fire tOut only once; Show clears the flag.
		if (bIsHiding)
		{
			return;
		}
		bIsHiding = true;
		if (animator)
		{
			animator.SetTrigger("tOut");
		}
	}

	public void Animation_OnDisplayIn()
	{
		onDisplayIn?.Invoke(this);
	}

	internal AsteroidJobDataSuccessOre GetMineJobDataSuccessOre()
	{
		return successData;
	}
}
