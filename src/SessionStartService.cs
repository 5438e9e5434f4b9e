/*
 * Each time the session number changes to a nonzero value, decides whether to offer the
 * welcome-back screen, a payday or a card gift, and publishes each answer as a reactive flag. The
 * checks combine whether a save exists, tutorial progress, whether a sun or harvest event is
 * running, time since the last save, and uncollected profit summed over all plot managers.
 * Welcome-back and payday exclude each other through paydayTimerZero.
 */
using System;
using System.Linq;
using UniRx;
using UnityEngine;
using Zenject;
using Big;

public class SessionStartService : IInitializable
{
	[Inject]
	GameService game;
	[Inject("Root")]
	private GameObject root;

	HarvestManager m_hm;
	ReactiveProperty<BigDouble> m_notCollected;

	public ReactiveProperty<bool> SessionStart = new ReactiveProperty<bool>(false);
	public ReactiveProperty<bool> ShowWelcomeBack = new ReactiveProperty<bool>(false);
	public ReactiveProperty<bool> ShowPayday = new ReactiveProperty<bool>(false);
	public ReactiveProperty<bool> CanGiveGachaGift = new ReactiveProperty<bool>(false);

	public void Initialize ()
	{
		// Needs a scene object named "HarvestManager" to exist when Initialize runs.
		m_hm = GameObject.Find ("HarvestManager").GetComponent<HarvestManager> ();
		// CombineLatest emits only after every plot has reported once; plots holding 10 and 25
		// give 35.
		m_notCollected = game.PlotManagers().Select(pm => pm.accumulatedProfit)
			.CombineLatest() //latest of each of them
			.Select(vals => vals.Aggregate((BigDouble)0, (a, b) => a + b)) //aggregate together
				.ToReactiveProperty();

		// Force-notifying makes listeners react each session, even when the answer matches the
		// previous one.
		game.Player.SessionNumber
			.Where(sessionNo => sessionNo != 0)
			.Subscribe(_ => ShowWelcomeBack.SetValueAndForceNotify(CheckSessionGoodForWelcomeback()))
			.AddTo(root);
		
		game.Player.SessionNumber
			.Where(sessionNo => sessionNo != 0)
			.Subscribe(_ => ShowPayday.SetValueAndForceNotify(CheckSessionGoodForPayday()))
			.AddTo(root);

		game.Player.SessionNumber
			.Where(sessionNo => sessionNo != 0)
			.Subscribe(_ => CanGiveGachaGift.SetValueAndForceNotify(CheckSessionGoodForGachaGift()))
			.AddTo(root);
	}

	bool CheckSessionGoodForWelcomeback()
	{
		return hasSaveData() && notBlockingGameState() && !paydayTimerZero() && hasBeenAway() && hasCollected();
	}

	bool CheckSessionGoodForPayday()
	{
		return hasSaveData() && notBlockingGameState() && paydayTimerZero();
	}

	bool CheckSessionGoodForGachaGift()
	{
		return hasSaveData() && notBlockingGameState() && hasBeenAway() && hasCollected();
	}

	bool hasSaveData()
	{
		return game.Player.LastSaved > 0;
	}

	bool notBlockingGameState()
	{
		return game.Player.PlayerGoalStep.Value >= 9 && //not in the beginning (tutorial)
			!game.SunEventOn.Value && !m_hm.HarvestEventOnGoing.Value; //Sun event not on
	}

	bool hasBeenAway()
	{
		return (timeAwaySinceLastSave() > 0); //has been away
	}

	bool hasCollected()
	{
		return m_notCollected.Value > 0; //has something notCollected
	}

	float timeAwaySinceLastSave()
	{
		// LastSaved is compared in ticks, so a gap of 600,000,000 ticks is 60 seconds away.
		return (float)new TimeSpan (UnbiasedTime.Instance.Now().Ticks - game.Player.LastSaved).TotalSeconds;
	}

	bool paydayTimerZero()
	{
		var timeAway = timeAwaySinceLastSave ();
		// A timer of 0 always counts as due. With a timer of 300, being away 400 s gives true and
		// being away 200 s gives false.
		return (game.Player.PayDayTimer.Value > 0 && timeAway >= game.Player.PayDayTimer.Value) || game.Player.PayDayTimer.Value == 0; //ignore payday
	}
}
