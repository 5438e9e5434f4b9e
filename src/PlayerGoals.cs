/*
 * Runs a fixed chain of beginner goals. Init builds the ordered Items list, and the player's
 * PlayerGoalStep holds the index of the current goal. ActiveGoal follows that step. Each step has
 * a one-shot watcher that listens to its game condition only while its own item is active. When
 * the condition holds, the watcher increments PlayerGoalStep, which moves ActiveGoal to the next
 * item. A step equal to Items.Count means every goal is done and sets ActiveGoal to null. Init
 * must run before Initialize, because the watchers index into Items.
 */
using System;
using UnityEngine;
using UniRx;
using UnityEngine.UI;
using Zenject;
using System.Collections.Generic;
using Big;

public class PlayerGoals : IInitializable {
   [Inject] GameService game;
   [Inject] LocalizationService loc;
   [Inject("Root")] GameObject root;
   public List<PlayerGoalItem> Items;

   /// <summary>
   /// Built from a source that never emits, so it starts with no published value, and the watchers
   /// stay idle until SetupGoal assigns an item.
   /// </summary>
   public ReactiveProperty<PlayerGoalItem> ActiveGoal = Observable.Never<PlayerGoalItem>().ToReactiveProperty();

   [PostInject]
   void Init() {  
      // List order defines the step numbers used in BindSubscribers, so the two must change
      // together. For example, index 4 is the 1000-coin goal and index 10 is the harvest goal.
      Items = new List<PlayerGoalItem>();

      Items.Add(new PlayerGoalItem(loc, GoalType.unlock, null, "Carrots"));
      Items.Add(new PlayerGoalItem(loc, GoalType.collectCoins, 20, null));
      Items.Add(new PlayerGoalItem(loc, GoalType.plantCarrots, 5, "Carrots"));

      Items.Add(new PlayerGoalItem(loc, GoalType.unlock, null, "Cows"));
      Items.Add(new PlayerGoalItem(loc, GoalType.collectCoins2, 1000, null));

      Items.Add(new PlayerGoalItem(loc, GoalType.automateCarrots, null, "Carrots"));
      
      Items.Add(new PlayerGoalItem(loc, GoalType.cloudOpened, null, null));
      
      Items.Add(new PlayerGoalItem(loc, GoalType.collectCoins2, 100000, null));

      Items.Add(new PlayerGoalItem(loc, GoalType.sunOpened, null, null));

      Items.Add(new PlayerGoalItem(loc, GoalType.collectCoins2, 21000000, null));

      Items.Add(new PlayerGoalItem(loc, GoalType.harvest, 6, null));
   }
   public void Initialize() {
      BindSubscribers();
   }

   /// <summary>
   /// Each time ActiveGoal becomes Items[step], this subscribes to that goal's condition. TakeUntil
   /// cuts the condition off when ActiveGoal moves to another item, and Switch drops any earlier
   /// inner stream. Take(1) lets the goal fire once and then unsubscribe, so no step can complete
   /// twice. The comparison is by reference, so the three collectCoins2 items stay distinct.
   /// </summary>
   IObservable<A> GoalObs<A>(int step, Func<PlayerGoalItem, IObservable<A>> goal) {
      return ActiveGoal
         .Where(i => (object) i == Items[step])
         .Select(g => goal(g).TakeUntil(ActiveGoal.Where(i => (object) i != Items[step])))
         .Switch()
         .Take(1);
   }

   void BindSubscribers() {
      GoalObs(0, _ => getCarrotPlotManager().State.Locked.Where(locked => !locked))
         .Subscribe(_ => 
            GoalCompleted()
         )
         .AddTo(root);

      // Only this money goal compares against the RoundSmall(200) value; the later money goals
      // compare the raw amount.
      GoalObs(1, goal => game.Player.Money.Where(money => money.RoundSmall(200) >= goal.requirement))
         .Subscribe(_ => 
            GoalCompleted()
         )
         .AddTo(root);

      GoalObs(2, goal => getCarrotPlotManager().State.ProductionAmount.Where(amount => amount >= goal.requirement))
         .Subscribe(_ => 
            GoalCompleted()
         )
         .AddTo(root);

      GoalObs(3, _ => getCowPlotManager().State.Locked.Where(locked => !locked))
         .Subscribe(_ => 
            GoalCompleted()
         )
         .AddTo(root);

       GoalObs(4, goal => game.Player.Money.Where(money => money >= goal.requirement))
         .Subscribe(_ => 
            GoalCompleted()
         )
         .AddTo(root);

        // Completes when the carrot plot's Farmer value turns true.
        GoalObs(5, _ => getCarrotPlotManager().State.Farmer.Where(hasFarmer => hasFarmer))
         .Subscribe(_ => 
            GoalCompleted()
         )
         .AddTo(root);

        GoalObs(6, _ => game.UI.CloudEventShown.Where(shown => shown))
         .Subscribe(_ => 
            GoalCompleted()
         )
         .AddTo(root);

        GoalObs(7, goal => game.Player.Money.Where(money => money >= goal.requirement))
            .Subscribe(_ => 
               GoalCompleted()
            )
            .AddTo(root);

        GoalObs(8, goal => game.UI.SunEventShown.Where(shown => shown))
            .Subscribe(_ => 
               GoalCompleted()
            )
            .AddTo(root);

        GoalObs(9, goal => game.Player.Money.Where(money => money >= goal.requirement))
            .Subscribe(_ => 
               GoalCompleted()
            )
            .AddTo(root);

        // Passing true makes ObserveCountChanged emit the current count at once, so plots already
        // unlocked count toward the requirement of 6.
        GoalObs(10, goal => game.UnlockedPlots.ObserveCountChanged(true).Where(count => count >= goal.requirement))
            .Subscribe(_ => 
               GoalCompleted()
            )
            .AddTo(root);

        // A step of -1 leaves ActiveGoal unset. The watchers stay bound but wait until SetupGoal
        // is called.
        if (game.Player.PlayerGoalStep.Value != -1) {
           SetupGoal();
        }
   }


   public void SetupGoal() {
      // Assigns the current item at once. The two subscriptions below then track later step
      // changes, and a step equal to Items.Count clears the goal.
      ActiveGoal.Value = game.Player.PlayerGoalStep.Value == Items.Count ? null : Items[game.Player.PlayerGoalStep.Value];

      game.Player.PlayerGoalStep
         .Where(step => Items.Count > step)
         .Subscribe(step => ActiveGoal.Value = Items[step])
         .AddTo(root);

      game.Player.PlayerGoalStep
         .Where(step => step == Items.Count)
         .Subscribe(_ => ActiveGoal.Value = null)
         .AddTo(root);
   }

   PlotManager getCarrotPlotManager() {
      return game.Plots["Carrots"].GetComponent<PlotManager>();
   }

   PlotManager getCowPlotManager() {
       return game.Plots["Cows"].GetComponent<PlotManager>();
    }

   /// <summary>
   /// The increment reaches the subscriptions made in SetupGoal, which change ActiveGoal. That ends
   /// this goal's TakeUntil window and opens the next one.
   /// </summary>
   void GoalCompleted() {
      Debug.Log("Goal " + game.Player.PlayerGoalStep.Value + " completed.");
      game.Player.PlayerGoalStep.Value++;
   }
}


/// <summary>
/// Data for one goal: its kind, an optional numeric target, an optional plot name, and a localized
/// description built once in the constructor.
/// </summary>
public class PlayerGoalItem {
   public GoalType type { get; private set; }
   public BigDouble requirement { get; private set; }
   public string plotName;
   public string description { get; private set; }

   /// <summary>
   /// Goals with no numeric target pass a null requirement.
   /// </summary>
   public PlayerGoalItem(LocalizationService loc, GoalType t, BigDouble r = null, string pn = null) {
      type = t;
      requirement = r;
      plotName = pn;
      description = CreateDescription(loc, this, String.Empty);
   }

   /// <summary>
   /// Only unlock goals look at the plot name. An unlock goal for any plot other than Carrots or
   /// Cows keeps the passed-in String.Empty.
   /// </summary>
   string CreateDescription(LocalizationService loc, PlayerGoalItem item, string s) {
      switch (item.type) {
         case GoalType.unlock:

         if (item.plotName == "Carrots")
            s = loc.Text("tutorial.goal.01");
         else if (item.plotName == "Cows") {
            s = loc.Text("tutorial.goal.02");
         }
         break;
         case GoalType.collectCoins:
            // Coin targets are formatted through BigString with 2 as the second argument, while
            // the planting target uses plain ToString.
            s = loc.Text("tutorial.goal.03", BigString.ToString(item.requirement, 2));
         break;
         case GoalType.collectCoins2:
            s = loc.Text("tutorial.goal.032", BigString.ToString(item.requirement, 2));
         break;
         case GoalType.plantCarrots:
            s = loc.Text("tutorial.goal.04", item.requirement.ToString());
         break;
         case GoalType.automateCarrots:
            s = loc.Text("tutorial.goal.05");
         break;
         case GoalType.harvest:
            s = loc.Text("tutorial.goal.06");
         break;
         case GoalType.cloudOpened:
            s = loc.Text("tutorial.goal.07");
         break;
         case GoalType.sunOpened:
            s = loc.Text("tutorial.goal.08");
         break;
      }   
      return s; 
   }
}
