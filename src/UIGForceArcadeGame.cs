/*
 * Runs the client side of a button-mashing mini-game on one player's canvas. A bar starts full and
 * drains each physics step at a speed that slowly rises, and each press of the prompted button
 * refills it by less as the speed grows. Update reads the input and raises a hit flag; FixedUpdate
 * consumes the flag, simulates, sends speed and whole-second score to the GForceArcadeGame, and
 * asks it to exit when the bar empties. Before the game state begins, the bar animates from empty
 * to full over a boot-up period.
 */
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIGForceArcadeGame : UIPlayerBasedCanvas
{
	private const float BootupSeconds = 1.5f;

	private const float MaxSpeed = 200f;

	private const float MaxAnimationSpeed = 3f;

	[SerializeField]
	private Image glyphImage;

	[SerializeField]
	private Image hitImage;

	[SerializeField]
	private Animation glypthPressedAnimation;

	[SerializeField]
	private AnimationClip glypthPressedClip;

	[SerializeField]
	private TextMeshProUGUI scoreText;

	private GForceArcadeGame game;

	/// <summary>
	/// Bar fill from 0 to 1, used to scale the hit image's width.
	/// </summary>
	private float gameValue;

	private float timeLasted;

	/// <summary>
	/// Once set, simulation continues even if game stops reporting its game state.
	/// </summary>
	private bool bGameStarted;

	private float timeSinceShow;

	private float syncAnimationSpeedTime;

	private int currentScore;

	/// <summary>
	/// Drain rate in bar units per second; it grows by accelerationSpeed each second and is capped
	/// at MaxSpeed.
	/// </summary>
	private float speedValue = 0.1f;

	private float accelerationSpeed = 0.06f;

	private Vector2 defaultHitSizeDelta;

	/// <summary>
	/// Set by input in Update and cleared by the next FixedUpdate, so a press is carried from the
	/// frame loop into the physics loop.
	/// </summary>
	private bool bPlayerHit;

	protected override void Awake()
	{
		base.Awake();
		if (hitImage)
		{
			// The full width is captured so the bar can be drawn as a fraction of it.
			defaultHitSizeDelta = hitImage.rectTransform.sizeDelta;
		}
	}

	public void Show(GForceArcadeGame game)
	{
		this.game = game;
		// Start time for the boot-up fill in SimulateNotInGameState.
		timeSinceShow = Time.time;
		Show();
	}

	private void Update()
	{
		if (!game)
		{
			return;
		}
		if (game.IsInGameState())
		{
			SimulatePlayerInput();
		}
	}

	private void FixedUpdate()
	{
		if (!game)
		{
			return;
		}
		if (game.IsInGameState() || bGameStarted)
		{
			if (!bGameStarted)
			{
				// The first in-game step starts from a full bar regardless of how far the boot-up
				// got.
				gameValue = 1f;
				bGameStarted = true;
			}
			if (bPlayerHit)
			{
				bPlayerHit = false;
				// Example: speed 0.1, fixed step 0.02, rate 60 gives factor 0.9995 and step 0.002,
				// so the bar gains about 0.12. The factor bottoms out at 0.14 once speed reaches
				// 172.
				float factor = speedValue / MaxSpeed;
				factor = Mathf.Clamp01(factor);
				factor = Mathf.Clamp(1f - factor, 0.14f, 1f);
				float speedStep = speedValue * Time.fixedDeltaTime;
				// Half physics precision halves the refill multiplier from 60 to 30.
				float rate = (UnitySingleton<GameInstance>.Instance.GetServerPhysicsPrecisionMode() != PhysicsPrecisionMode.Half) ? 60f : 30f;
				gameValue += speedStep * (rate * factor);
				gameValue = Mathf.Clamp(gameValue, 0f, 1f);
			}
			SimulateGame();
		}
		else
		{
			SimulateNotInGameState();
		}
	}

	private void SimulateNotInGameState()
	{
		// For example, 0.75 s after Show the bar is at 0.5, and it stays at 1 from 1.5 s on.
		gameValue = (Time.time - timeSinceShow) / BootupSeconds;
		if (gameValue > 1f)
		{
			gameValue = 1f;
		}
		if (glyphImage)
		{
			glyphImage.enabled = false;
		}
		if (hitImage)
		{
			hitImage.rectTransform.sizeDelta = new Vector2(defaultHitSizeDelta.x * gameValue, defaultHitSizeDelta.y);
		}
	}

	private void SimulateGame()
	{
		timeLasted += Time.fixedDeltaTime;
		// Speed grows by 0.06 per second, so going from 0.1 to 1.0 takes 15 s.
		speedValue += Time.fixedDeltaTime * accelerationSpeed;
		if (speedValue > MaxSpeed)
		{
			speedValue = MaxSpeed;
		}
		// At speed 0.1 with a 0.02 s step, the bar loses 0.002 per step, or 0.1 per second.
		gameValue -= Time.fixedDeltaTime * speedValue;
		gameValue = Mathf.Clamp(gameValue, 0f, 1f);
		if (hitImage)
		{
			hitImage.rectTransform.sizeDelta = new Vector2(defaultHitSizeDelta.x * gameValue, defaultHitSizeDelta.y);
		}
		if (!game)
		{
			return;
		}
		// Sends at most one speed update per 0.1 s of fixed time.
		if (Time.fixedTime - syncAnimationSpeedTime > 0.1f)
		{
			// Speed is normalised by MaxAnimationSpeed; for example, 0.3 becomes 0.1.
			float speed = speedValue / MaxAnimationSpeed;
			syncAnimationSpeedTime = Time.fixedTime;
			game.ClientSendSpeed(speed);
		}
		// An empty bar ends the run, and the score step is skipped for that tick.
		if (gameValue <= 0f)
		{
			game.ClientRequestExit(playerController);
			return;
		}
		// The score is whole seconds survived, sent only when it changes, so about once per
		// second.
		int seconds = (int)timeLasted;
		if (seconds != currentScore)
		{
			currentScore = seconds;
			if (scoreText)
			{
				scoreText.text = currentScore.ToString();
			}
			game.ClientSendScore(currentScore);
		}
	}

	private void SimulatePlayerInput()
	{
		Player rewiredPlayer = GetRewiredPlayer();
		if (rewiredPlayer != null)
		{
			// Keyboard and mouse use a different action than other controllers, and the glyph
			// shown follows the same choice.
			string actionName = ((GetActiveControllerType() == ControllerType.Keyboard || GetActiveControllerType() == ControllerType.Mouse) ? "Quicktime_Event_04" : "Quicktime_Event_01");
			if (glyphImage)
			{
				glyphImage.enabled = true;
				glyphImage.sprite = InputGlyphs.GetGlyph(rewiredPlayer, actionName);
			}
			if (rewiredPlayer.GetButtonDown(actionName))
			{
				if (glypthPressedAnimation && glypthPressedClip)
				{
					// Stopping before playing restarts the press animation from its start on rapid
					// presses.
					glypthPressedAnimation.Stop();
					glypthPressedAnimation.Play(glypthPressedClip.name);
				}
				bPlayerHit = true;
			}
		}
		else if (glyphImage)
		{
			glyphImage.enabled = false;
		}
	}
}
