/*
 * Fills the level-up panel with the gem reward and the current level's localized title, and plays
 * the level-up sound.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using UniRx;
using UniRx.Triggers;
using System;

public class LevelUpEffects : MonoBehaviour
{
	[Inject] private GameService game;
	[Inject] private AudioService audio;
	[Inject] private LocalizationService localization;

	public string m_levelUpAudio;
	public Text m_levelUpTitle;
	public Text m_gemRewardAmount;

	void Start()
	{
		m_gemRewardAmount.text = "+" + game.settings.gemRewardForLevelUp;
		m_levelUpTitle.text = localization.Text(game.PlayerXp.CurrentLevel.Value.titleKey);
		// The clip arrives through an observable and is played when it is delivered.
		audio.Clip(m_levelUpAudio).Subscribe(c => {
			audio.Play(c);
		});
	}
}
