/*
 * A dye-shop screen that recolours the space player's helmet, hat and clothes on a rendered
 * preview. Show(DyeShop, CharacterUIRenderer) stores the shop and renderer, copies the saved
 * helmet and hat colours into fields and selects the helmet tab. Tab buttons, also reachable by
 * LB/RB cycling, call SetSelectedClothes, which loads the chosen piece's colour into the hue,
 * saturation and value sliders. Slider changes run OnColourChanged, which paints the preview piece
 * and updates the cached helmet or hat colour. OnApplyDye later writes those cached colours into
 * saved data and sends the clothes update.
 */
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;

public class UIPlayerBasedSpaceShopDyeClothes : UIPlayerBasedShopDyeClothesBase
{
	/// <summary>
	/// Degrees per axis unit in Update: a joystick axis of 0.2 turns the preview 1 degree that
	/// frame, while a mouse axis of 0.1 is first scaled by 10 and turns it 5 degrees.
	/// </summary>
	private const float RotatePlayer = 5f;

	[SerializeField]
	private string costFormat = "${0}";

	[Header("Miscs")]
	[SerializeField]
	private RawImage playerRenderImage;

	[SerializeField]
	private TMPro.TextMeshProUGUI costText;

	[SerializeField]
	private LocalizedString freeText;

	[Header("Buttons")]
	[SerializeField]
	private RectTransform buttonsParent;

	[SerializeField]
	private Button cancelButton;

	[SerializeField]
	private Button buyButton;

	[SerializeField]
	private Button helmetButton;

	[SerializeField]
	private Button hatButton;

	[SerializeField]
	private Button topButton;

	[SerializeField]
	private Button bottomButton;

	[SerializeField]
	private Button lbButton;

	[SerializeField]
	private Button rbButton;

	[SerializeField]
	private Button defaultButton;

	[Header("Sliders")]
	[SerializeField]
	private Slider hueSlider;

	[SerializeField]
	private Slider saturationSlider;

	[SerializeField]
	private Slider valueSlider;

	[SerializeField]
	private RawImage hueSliderBackground;

	[SerializeField]
	private RawImage saturationSliderBackground;

	[SerializeField]
	private RawImage valueSliderBackground;

	/// <summary>
	/// Two-pixel strip created once by SetSaturationColour, rewritten on every hue change and
	/// destroyed in OnDestroy.
	/// </summary>
	private Texture2D saturationTexture;

	/// <summary>
	/// Tab drawn as selected, set only by SetTab; LB/RB cycling steps from its position in tabs.
	/// </summary>
	private Button previousTabButton;

	/// <summary>
	/// Order is helmet, hat, top, bottom, and LB/RB wrap through it in that order; unassigned
	/// buttons are still added as null entries.
	/// </summary>
	private List<Button> tabs = new List<Button>();

	private DyeShop dyeShop;

	private CharacterUIRenderer characterUIRenderer;

	/// <summary>
	/// Last piece picked by SetSelectedClothes; Head makes OnColourChanged and
	/// OnDefaultButtonClicked act on the SpaceHelmet piece.
	/// </summary>
	private ClothingSelectionType selectionType;

	/// <summary>
	/// False until the first SetSelectedClothes completes; after that, every helmet selection
	/// rebuilds the preview helmet from saved data.
	/// </summary>
	private bool bFirstSet;

	/// <summary>
	/// Working hat and helmet colours: seeded in Show, changed by OnColourChanged and saved by
	/// OnApplyDye.
	/// </summary>
	private Color currentHatColor;

	private Color currentHelmetColor;

	/// <summary>
	/// Time of the last selection; OnColourChanged ignores slider events for 0.1 s after it, so the
	/// slider writes made by SetColour don't push part-updated HSV mixes onto the piece.
	/// </summary>
	private float delayClothingApply;

	/// <summary>
	/// Reused by Update's raycast on each held-mouse frame instead of allocating new objects.
	/// </summary>
	private PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);

	private List<RaycastResult> results = new List<RaycastResult>();

	protected override void Awake()
	{
		base.Awake();
		if (cancelButton)
		{
			cancelButton.onClick.AddListener(OnCancelButtonClicked);
		}
		if (buyButton)
		{
			buyButton.onClick.AddListener(OnBuyButtonClicked);
		}
		if (helmetButton)
		{
			helmetButton.onClick.AddListener(OnHelmetButtonClicked);
		}
		if (hatButton)
		{
			hatButton.onClick.AddListener(OnHatButtonClicked);
		}
		if (topButton)
		{
			topButton.onClick.AddListener(OnTopButtonClicked);
		}
		if (bottomButton)
		{
			bottomButton.onClick.AddListener(OnBottomButtonClicked);
		}
		if (defaultButton)
		{
			defaultButton.onClick.AddListener(OnDefaultButtonClicked);
		}
		// Each tab gets SetTab after its own handler, so the piece is chosen before the highlight
		// moves.
		tabs.Add(helmetButton);
		tabs.Add(hatButton);
		tabs.Add(topButton);
		tabs.Add(bottomButton);
		for (int i = 0; i < tabs.Count; i++)
		{
			Button button = tabs[i];
			if (button)
			{
				// The lambda captures this iteration's button local, so each listener highlights
				// its own tab.
				button.onClick.AddListener(delegate
				{
					SetTab(button);
				});
			}
		}
		if (lbButton)
		{
			lbButton.onClick.AddListener(OnLBButtonClicked);
		}
		if (rbButton)
		{
			rbButton.onClick.AddListener(OnRBButtonClicked);
		}
		if (hueSliderBackground)
		{
			hueSliderBackground.texture = CreateHueTexture();
		}
		if (valueSliderBackground)
		{
			valueSliderBackground.texture = CreateValueTexture();
		}
		// Builds the first saturation strip from the hue slider's starting value, or from white
		// when there is no hue slider.
		SetSaturationColour(GetHueColour());
		if (hueSlider)
		{
			hueSlider.onValueChanged.AddListener(OnHueSliderChanged);
		}
		if (saturationSlider)
		{
			saturationSlider.onValueChanged.AddListener(OnSaturationSliderChanged);
		}
		if (valueSlider)
		{
			valueSlider.onValueChanged.AddListener(OnValueSliderChanged);
		}
	}

	/// <summary>
	/// Releases the textures built at runtime by Awake and SetSaturationColour.
	/// </summary>
	private void OnDestroy()
	{
		if (saturationTexture)
		{
			Object.Destroy(saturationTexture);
			saturationTexture = null;
		}
		if (hueSliderBackground && hueSliderBackground.texture)
		{
			Object.Destroy(hueSliderBackground.texture);
			hueSliderBackground.texture = null;
		}
		if (valueSliderBackground && valueSliderBackground.texture)
		{
			Object.Destroy(valueSliderBackground.texture);
			valueSliderBackground.texture = null;
		}
	}

	/// <summary>
	/// Returns silently if the renderer, preview, controller, space controller or persistent data
	/// is missing, so nothing is saved in part before those checks pass.
	/// </summary>
	public override void OnApplyDye()
	{
		if (!characterUIRenderer)
		{
			return;
		}
		CharacterCustomize characterCustomize = characterUIRenderer.GetCharacterCustomize();
		if (!characterCustomize || !playerController)
		{
			return;
		}
		SpacePlayerController spacePlayerController = playerController as SpacePlayerController;
		if (!spacePlayerController)
		{
			return;
		}
		SavePlayerPersistentData playerPersistentData = playerController.GetPlayerPersistentData();
		if (playerPersistentData == null)
		{
			return;
		}
		PlayerClothesData currentClothes = playerPersistentData.CurrentClothes;
		PlayerClothesData clothesData = characterCustomize.GetClothesData();
		// The saved hat with only its colour replaced goes into the preview's clothes data, so any
		// other hat change on the preview is not sent.
		ClothingPieceData clothingHat = currentClothes.ClothingHat;
		clothingHat.clothingPrimaryColor = currentHatColor;
		clothesData.ClothingHat = clothingHat;
		SaveSpacePlayer saveSpacePlayer = spacePlayerController.GetSaveSpacePlayer();
		if (saveSpacePlayer != null)
		{
			saveSpacePlayer.currentHelmetColor = currentHelmetColor;
			// If the saved GUID doesn't parse, only the save's helmet colour changes; each
			// unlocked SpaceHelmet entry with a matching GUID is read, recoloured and stored back
			// at its index.
			if (System.Guid.TryParse(saveSpacePlayer.currentHelmetGuid, out var helmetGuid))
			{
				List<ClothingPieceData> unlockedClothingData = playerPersistentData.WardrobeData.GetUnlockedClothingData(ClothingSelectionType.SpaceHelmet);
				for (int i = 0; i < unlockedClothingData.Count; i++)
				{
					if (unlockedClothingData[i].clothingPrefabGUID == helmetGuid)
					{
						ClothingPieceData entry = unlockedClothingData[i];
						entry.clothingPrimaryColor = currentHelmetColor;
						unlockedClothingData[i] = entry;
					}
				}
			}
			spacePlayerController.ClientSyncSpacePlayer();
		}
		// Runs even when there is no SaveSpacePlayer, sending the hat colour alone.
		playerController.ClientUpdateClothes(clothesData);
	}

	/// <summary>
	/// Colours are cached before the base Show and the first selection, since SetSelectedClothes
	/// reads them to fill the sliders.
	/// </summary>
	public override void Show(DyeShop dyeShop, CharacterUIRenderer characterUIRenderer)
	{
		this.dyeShop = dyeShop;
		this.characterUIRenderer = characterUIRenderer;
		if (playerController)
		{
			SpacePlayerController spacePlayerController = playerController as SpacePlayerController;
			if (spacePlayerController)
			{
				SaveSpacePlayer saveSpacePlayer = spacePlayerController.GetSaveSpacePlayer();
				if (saveSpacePlayer != null)
				{
					currentHelmetColor = saveSpacePlayer.currentHelmetColor;
				}
				currentHatColor = spacePlayerController.GetPlayerPersistentData().CurrentClothes.ClothingHat.clothingPrimaryColor;
			}
		}
		Show();
		if (playerRenderImage && characterUIRenderer)
		{
			playerRenderImage.texture = characterUIRenderer.GetRenderTexture();
		}
		if (dyeShop)
		{
			bool bWearingOutfit = dyeShop.IsWearingOutfit();
			if (buttonsParent)
			{
				// Outfit wearers get no tab buttons; the delayed selection below switches them to
				// the Unique piece.
				buttonsParent.gameObject.SetActive(!bWearingOutfit);
			}
			SetTab(helmetButton);
			SetSelectedClothes(ClothingSelectionType.Head, bSpaceHelmet: true);
			StartCoroutine(SetSelected());
			// Runs 0.1 s later and selects again, restamping delayClothingApply so its slider
			// writes are also ignored.
			System.Collections.IEnumerator SetSelected()
			{
				yield return new WaitForSeconds(0.1f);
				if (bWearingOutfit)
				{
					SetSelectedClothes(ClothingSelectionType.Unique, bSpaceHelmet: false);
				}
				else
				{
					SetSelectedClothes(ClothingSelectionType.Head, bSpaceHelmet: true);
				}
			}
		}
		if (costText)
		{
			// With costFormat "${0}", a cost of 25 shows "$25"; zero or less shows the localized
			// free text.
			int cost = dyeShop.GetCost();
			if (cost > 0)
			{
				costText.text = string.Format(costFormat, cost);
			}
			else
			{
				costText.text = freeText.GetLocalizedString();
			}
		}
	}

	/// <summary>
	/// The shop argument is ignored.
	/// </summary>
	public void Hide(DyeShop dyeShop)
	{
		Hide();
	}

	/// <summary>
	/// Hide undoes each of these steps: cursor, gameplay input, LB/RB callbacks and minimap.
	/// </summary>
	public override void Show()
	{
		base.Show();
		SetCursorVisible(visible: true);
		SetGameplayInputEnabled(enabled: false);
		AddLBPressedCallback(OnLBPressed);
		AddRBPressedCallback(OnRBPressed);
		if (playerController)
		{
			playerController.SetMinimapVisible(visible: false);
		}
		SetSelected(base.gameObject);
		CheckLBRBVisible();
	}

	public override void Hide()
	{
		base.Hide();
		SetCursorVisible(visible: false);
		SetGameplayInputEnabled(enabled: true);
		RemoveLBPressedCallback(OnLBPressed);
		RemoveRBPressedCallback(OnRBPressed);
		if (playerController)
		{
			playerController.SetMinimapVisible(visible: true);
		}
	}

	/// <summary>
	/// Turns the preview camera pivot about the up axis. A joystick turns it every frame, while a
	/// mouse turns it only while the left button is held and a UI raycast hits the preview image.
	/// </summary>
	private void Update()
	{
		Rewired.Player player = GetRewiredPlayer();
		if (player == null)
		{
			return;
		}
		float axis;
		if (GetActiveControllerType() == ControllerType.Joystick)
		{
			axis = player.GetAxisRelative("LookDeltaX", 50f);
		}
		else
		{
			bool overPreview = false;
			if (Input.GetMouseButton(0) && playerRenderImage)
			{
				eventDataCurrentPosition.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
				results.Clear();
				EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
				for (int i = 0; i < results.Count; i++)
				{
					if (results[i].gameObject == playerRenderImage.gameObject)
					{
						overPreview = true;
					}
				}
			}
			if (!overPreview)
			{
				return;
			}
			axis = player.GetAxisRelative("LookDeltaX", 50f) * 10f;
		}
		if (dyeShop)
		{
			characterUIRenderer.GetCameraPivot().localRotation *= Quaternion.AngleAxis(axis * RotatePlayer, Vector3.up);
		}
	}

	protected override void OnLastActiveControllerChanged(Controller controller)
	{
		base.OnLastActiveControllerChanged(controller);
		CheckLBRBVisible();
	}

	/// <summary>
	/// Seven pixels run red, yellow, green, cyan, blue, magenta and back to red, the same order
	/// HSVToRGB gives for hue 0 to 1, so the strip matches the slider.
	/// </summary>
	private Texture2D CreateHueTexture()
	{
		Color[] colors = new Color[7]
		{
			new Color(1f, 0f, 0f),
			new Color(1f, 1f, 0f),
			new Color(0f, 1f, 0f),
			new Color(0f, 1f, 1f),
			new Color(0f, 0f, 1f),
			new Color(1f, 0f, 1f),
			new Color(1f, 0f, 0f)
		};
		Texture2D texture = new Texture2D(colors.Length, 1)
		{
			name = "Hue Texture"
		};
		texture.SetPixels(colors);
		texture.wrapMode = TextureWrapMode.Repeat;
		texture.Apply();
		return texture;
	}

	/// <summary>
	/// Black to white, matching value 0 to 1 at full brightness.
	/// </summary>
	private Texture2D CreateValueTexture()
	{
		Color[] colors = new Color[2]
		{
			Color.black,
			Color.white
		};
		Texture2D texture = new Texture2D(colors.Length, 1)
		{
			name = "Value Texture"
		};
		texture.SetPixels(colors);
		texture.wrapMode = TextureWrapMode.Repeat;
		texture.Apply();
		return texture;
	}

	/// <summary>
	/// White on the left is saturation 0, and the given hue at full strength on the right is
	/// saturation 1.
	/// </summary>
	private void SetSaturationColour(Color hueColor)
	{
		if (saturationTexture == null)
		{
			saturationTexture = new Texture2D(2, 1);
			saturationTexture.name = "Saturation Texture";
		}
		Color[] colors = new Color[2] { Color.white, hueColor };
		if (saturationTexture)
		{
			saturationTexture.SetPixels(colors);
			saturationTexture.wrapMode = TextureWrapMode.Repeat;
			saturationTexture.Apply();
		}
		if (saturationSliderBackground)
		{
			saturationSliderBackground.texture = saturationTexture;
		}
	}

	/// <summary>
	/// LB/RB are shown only for a joystick and are toggled only when both are assigned.
	/// </summary>
	private void CheckLBRBVisible()
	{
		if (GetActiveControllerType() != ControllerType.Joystick)
		{
			if (lbButton && rbButton)
			{
				lbButton.gameObject.SetActive(value: false);
				rbButton.gameObject.SetActive(value: false);
			}
		}
		else if (lbButton && rbButton)
		{
			lbButton.gameObject.SetActive(value: true);
			rbButton.gameObject.SetActive(value: true);
		}
	}

	/// <summary>
	/// Stamps the time first, so slider events raised by the SetColour calls below are ignored. If
	/// no renderer is present, it returns before selectionType and bFirstSet are updated.
	/// </summary>
	private void SetSelectedClothes(ClothingSelectionType selectionType, bool bSpaceHelmet)
	{
		delayClothingApply = Time.time;
		if (bSpaceHelmet)
		{
			if (!characterUIRenderer)
			{
				return;
			}
			CharacterCustomize characterCustomize = characterUIRenderer.GetCharacterCustomize();
			if (characterCustomize)
			{
				// On the first call the preview helmet is rebuilt only when switching into Head
				// from another type; after that it is rebuilt on every helmet selection. An
				// unparsable GUID becomes the default Guid.
				if ((bFirstSet || (this.selectionType != ClothingSelectionType.Head && selectionType == ClothingSelectionType.Head)) && (playerController && playerController is SpacePlayerController spacePlayerController))
				{
					SaveSpacePlayer saveSpacePlayer = spacePlayerController.GetSaveSpacePlayer();
					if (saveSpacePlayer != null)
					{
						characterCustomize.SetClothesData(new ClothingPieceData
						{
							clothingPrimaryColor = currentHelmetColor,
							clothingPrefabGUID = (System.Guid.TryParse(saveSpacePlayer.currentHelmetGuid, out var helmetGuid) ? helmetGuid : default)
						}, ClothingSelectionType.SpaceHelmet);
					}
				}
				SetColour(currentHelmetColor);
			}
		}
		else
		{
			if (!characterUIRenderer)
			{
				return;
			}
			CharacterCustomize characterCustomize = characterUIRenderer.GetCharacterCustomize();
			if (characterCustomize)
			{
				// The hat tab arrives here with SpaceHelmet: the saved hat, recoloured with the
				// cached hat colour, is placed in the preview's SpaceHelmet slot.
				if (selectionType == ClothingSelectionType.SpaceHelmet)
				{
					if (playerController)
					{
						ClothingPieceData clothingHat = playerController.GetPlayerPersistentData().CurrentClothes.ClothingHat;
						clothingHat.clothingPrimaryColor = currentHatColor;
						characterCustomize.SetClothesData(clothingHat, ClothingSelectionType.SpaceHelmet);
					}
					SetColour(currentHatColor);
				}
				else
				{
					ClothingPiece clothingPiece = characterCustomize.GetClothingPiece(selectionType);
					if (clothingPiece)
					{
						SetColour(clothingPiece.GetPrimaryColor());
					}
				}
			}
		}
		bFirstSet = true;
		this.selectionType = selectionType;
	}

	/// <summary>
	/// Selection is shown by calling OnDeselect/OnSelect directly, with the old tab cleared before
	/// the new one is lit.
	/// </summary>
	private void SetTab(Button tabButton)
	{
		if (!tabButton)
		{
			return;
		}
		if (previousTabButton)
		{
			previousTabButton.OnDeselect(new BaseEventData(EventSystem.current));
		}
		tabButton.OnSelect(new BaseEventData(EventSystem.current));
		previousTabButton = tabButton;
	}

	private void OnRBButtonClicked()
	{
		UIButtonSound component = rbButton.GetComponent<UIButtonSound>();
		if (component)
		{
			component.PlaySubmit();
		}
		// Example: from bottom (index 3), 3 + 1 = 4 ≥ 4 wraps to helmet (0). A previousTabButton
		// not found in tabs stops the cycle.
		int index = tabs.IndexOf(previousTabButton);
		if (index < 0 || index >= tabs.Count)
		{
			return;
		}
		index++;
		if (index >= tabs.Count)
		{
			index = 0;
		}
		Button button = tabs[index];
		if (button)
		{
			// OnSubmit fires the tab's onClick, so it runs the same handlers as a click: the piece
			// handler, then SetTab.
			button.OnSubmit(new BaseEventData(EventSystem.current));
		}
	}

	private void OnLBButtonClicked()
	{
		UIButtonSound component = lbButton.GetComponent<UIButtonSound>();
		if (component)
		{
			component.PlaySubmit();
		}
		int index = tabs.IndexOf(previousTabButton);
		if (index < 0 || index >= tabs.Count)
		{
			return;
		}
		// From helmet (index 0), 0 − 1 = −1 wraps to bottom (3).
		index--;
		if (index < 0)
		{
			index = tabs.Count - 1;
		}
		Button button = tabs[index];
		if (button)
		{
			button.OnSubmit(new BaseEventData(EventSystem.current));
		}
	}

	/// <summary>
	/// The shoulder button goes through rbButton's submit, so the click sound and the cycling share
	/// one path.
	/// </summary>
	private void OnRBPressed()
	{
		if (rbButton)
		{
			rbButton.OnSubmit(new BaseEventData(EventSystem.current));
		}
	}

	private void OnLBPressed()
	{
		if (lbButton)
		{
			lbButton.OnSubmit(new BaseEventData(EventSystem.current));
		}
	}

	/// <summary>
	/// No selection timestamp is set, so the slider events from SetColour pass through
	/// OnColourChanged and copy the reset colour into the cached helmet or hat colour.
	/// </summary>
	private void OnDefaultButtonClicked()
	{
		if (!characterUIRenderer)
		{
			return;
		}
		CharacterCustomize characterCustomize = characterUIRenderer.GetCharacterCustomize();
		if (!characterCustomize)
		{
			return;
		}
		if (selectionType == ClothingSelectionType.Head)
		{
			ClothingPiece clothingPiece = characterCustomize.GetClothingPiece(ClothingSelectionType.SpaceHelmet);
			if (clothingPiece)
			{
				clothingPiece.Default();
				SetColour(clothingPiece.GetPrimaryColor());
			}
		}
		else
		{
			ClothingPiece clothingPiece = characterCustomize.GetClothingPiece(selectionType);
			if (clothingPiece)
			{
				clothingPiece.Default();
				SetColour(clothingPiece.GetPrimaryColor());
			}
		}
	}

	private void OnBottomButtonClicked()
	{
		SetSelectedClothes(ClothingSelectionType.Bottom, bSpaceHelmet: false);
	}

	private void OnTopButtonClicked()
	{
		SetSelectedClothes(ClothingSelectionType.Top, bSpaceHelmet: false);
	}

	private void OnHatButtonClicked()
	{
		SetSelectedClothes(ClothingSelectionType.SpaceHelmet, bSpaceHelmet: false);
	}

	private void OnHelmetButtonClicked()
	{
		SetSelectedClothes(ClothingSelectionType.Head, bSpaceHelmet: true);
	}

	private void OnHueSliderChanged(float hue)
	{
		SetSaturationColour(GetHueColour());
		OnColourChanged();
	}

	private void OnSaturationSliderChanged(float saturation)
	{
		OnColourChanged();
	}

	private void OnValueSliderChanged(float value)
	{
		OnColourChanged();
	}

	/// <summary>
	/// Head recolours the SpaceHelmet piece and caches the colour only if that piece exists. Other
	/// types paint their own piece, and SpaceHelmet, the hat tab, also caches the hat colour even
	/// when no piece is found.
	/// </summary>
	private void OnColourChanged()
	{
		if (Time.time - delayClothingApply < 0.1f)
		{
			return;
		}
		if (!characterUIRenderer)
		{
			return;
		}
		CharacterCustomize characterCustomize = characterUIRenderer.GetCharacterCustomize();
		if (!characterCustomize)
		{
			return;
		}
		if (selectionType == ClothingSelectionType.Head)
		{
			ClothingPiece clothingPiece = characterCustomize.GetClothingPiece(ClothingSelectionType.SpaceHelmet);
			if (clothingPiece)
			{
				currentHelmetColor = GetHSVColour();
				clothingPiece.SetPrimaryColor(GetHSVColour());
			}
			return;
		}
		ClothingPiece selectedPiece = characterCustomize.GetClothingPiece(selectionType);
		if (selectedPiece)
		{
			selectedPiece.SetPrimaryColor(GetHSVColour());
		}
		if (selectionType == ClothingSelectionType.SpaceHelmet)
		{
			currentHatColor = GetHSVColour();
		}
	}

	private void OnBuyButtonClicked()
	{
		if (dyeShop)
		{
			dyeShop.Buy(playerController);
		}
	}

	private void OnCancelButtonClicked()
	{
		if (dyeShop)
		{
			dyeShop.CancelDyeShop(playerController);
		}
	}

	/// <summary>
	/// Full saturation and value, so the strip's right end is the pure hue; white when there is no
	/// hue slider.
	/// </summary>
	public Color GetHueColour()
	{
		if (hueSlider != null)
		{
			return Color.HSVToRGB(hueSlider.value, 1f, 1f);
		}
		return Color.white;
	}

	public Color GetHSVColour()
	{
		if (hueSlider != null && saturationSlider != null && valueSlider != null)
		{
			return Color.HSVToRGB(hueSlider.value, saturationSlider.value, valueSlider.value);
		}
		return Color.white;
	}

	/// <summary>
	/// Example: pure red (1, 0, 0) gives H 0, S 1, V 1. Each slider that changes raises its
	/// onValueChanged, which reaches OnColourChanged.
	/// </summary>
	public void SetColour(Color color)
	{
		Color.RGBToHSV(color, out var H, out var S, out var V);
		if (hueSlider)
		{
			hueSlider.value = H;
		}
		if (saturationSlider)
		{
			saturationSlider.value = S;
		}
		if (valueSlider)
		{
			valueSlider.value = V;
		}
	}
}
