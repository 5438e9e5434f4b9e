/*
 * Runs an 11-step tutorial driven by the player's stored goal step, game.Player.PlayerGoalStep. On
 * Start it does one of three things: it tears itself down if the step is already 11 or more, it
 * plays the entry menu if the step is -1, or it binds to the current step. BindSubs records each
 * higher step the player reaches, and Update then plays one goal-completed transition at a time,
 * gated by TransitionAllowed, until the shown step catches up. SetupStep shows the step's goal
 * text and calls a per-step method that turns on HUD flags in game.UI and wires UniRx streams that
 * place, show and hide the single TutorialFinger pointer. TutorialCompleted reveals the whole HUD
 * and destroys this object, taking every AddTo(this) subscription with it.
 */
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using UniRx;
using UniRx.Triggers;
using System;
using System.Linq;
public class TutorialManager : MonoBehaviour
{
    /// <summary>
    /// Gate for Update. A transition may start only while this is true. Update sets it false when
    /// starting one and SetupStep sets it true again for every step but the last, so transitions
    /// run one after another and never overlap.
    /// </summary>
    public ReactiveProperty<bool> TransitionAllowed = new ReactiveProperty<bool>(false);
    [Inject]
    private GameService game;

    [Inject]
    private PlayerGoals goals;

    public GameObject plantReminder;

    public GameObject TutorialEntryMenu;
    public GameObject TutorialEntryDialog1;
    public GameObject TutorialEntryDialog2;
    public GameObject TutorialEntryFarmAwayButton;

    public GameObject TutorialFinger;
    public Animator FingerAnimator;

    public GameObject Goal;
    public GameObject GoalCompleted;
    public UnityEngine.UI.Text GoalText;

    public GameObject SkipTutorialButton;

    public RectTransform PlantButtonTransform;
    public RectTransform FarmImprovementTransform;
    public Transform CarrotAutomatorTransform;
    public Transform CloudTransform;
    public RectTransform SunTransform;
    public GameObject ImprovementHomeTab;

    /// <summary>
    /// Valid steps are 0 to 10. A goal step at or above this value counts as finished in
    /// CheckTutorialDone, SetupStep's default case and SkipTutorial.
    /// </summary>
    private int m_tutorialSteps = 11;

    /// <summary>
    /// Start fills these once. The keys must match the lookups in the step methods, or the
    /// dictionary indexer throws KeyNotFoundException.
    /// </summary>
    Dictionary<string, Vector3> m_fingerPositions;
    Dictionary<string, Quaternion> m_fingerRotations;
    Animator m_goalAnimator;

    /// <summary>
    /// Highest goal step seen since BindSubs. Only the subscription in BindSubs raises it, and
    /// nothing lowers it.
    /// </summary>
    private int m_maxVisualStep;
    /// <summary>
    /// Step whose goal and UI are currently set up. Update moves it up by one per transition toward
    /// m_maxVisualStep.
    /// </summary>
    private int m_currentVisualStep;

    /// <summary>
    /// True between ShowFinger and FingerTapped. The hide branches read it so RemoveFinger fires
    /// only while a finger is out, and hideFingerDuringMenu combines it with MenuOpen.
    /// </summary>
    private ReactiveProperty<bool> m_showingFinger = new ReactiveProperty<bool>(false);

    public Camera UIcam;

    private void Start()
    {
        // With the tutorial already finished, TutorialCompleted shows the full HUD and destroys
        // the object, so none of the setup below runs.
        if (CheckTutorialDone())
        {
            TutorialCompleted();
            return;
        }

        //only in dev builds
        if (UnityEngine.Debug.isDebugBuild && game.settings.DebugBuild)
        {
            SkipTutorialButton.SetActive(true);
        }

        m_fingerPositions = new Dictionary<string, Vector3>();
        // Maps a world point seen by the main camera into the UI camera's space through shared
        // viewport coordinates. ShowFinger later replaces z with -5, so only x and y matter.
        // Carrots uses the world origin and Cows uses (0, 0, 2), both fixed at Start.
        Vector3 carrot = UIcam.ViewportToWorldPoint(Camera.main.WorldToViewportPoint(new Vector3(0, 0, 0)));
        m_fingerPositions.Add("Carrots", carrot);
        Vector3 cow = UIcam.ViewportToWorldPoint(Camera.main.WorldToViewportPoint(new Vector3(0, 0, 2)));
        m_fingerPositions.Add("Cows", cow);
        Vector3[] plantCorners = new Vector3[4];
        PlantButtonTransform.GetWorldCorners(plantCorners);
        // GetWorldCorners fills bottom-left, top-left, top-right and bottom-right in that order,
        // so index 2 puts the finger at the plant button's top-right corner.
        m_fingerPositions.Add("PlantButton", plantCorners[2]);
        m_fingerPositions.Add("FarmImprovement", FarmImprovementTransform.position);
        m_fingerPositions.Add("CarrotAutomator", CarrotAutomatorTransform.position);

        m_fingerRotations = new Dictionary<string, Quaternion>();
        m_fingerRotations.Add("PlantButton", Quaternion.Euler(0, 0, 80));
        m_fingerRotations.Add("FarmImprovement", Quaternion.Euler(0, 0, 310));
        m_fingerRotations.Add("Cloud", Quaternion.Euler(0, 0, 310));

        m_goalAnimator = Goal.GetComponent<Animator>();

        // A step of -1 means the tutorial has not begun, and FarmAwayPressed moves it to 0 before
        // binding. Any other saved step is resumed directly.
        if (game.Player.PlayerGoalStep.Value == -1)
        {
            StartCoroutine(ShowTutorialEntryMenu());
        }
        else
        {
            BindSubs();
        }
    }

    private bool CheckTutorialDone()
    {
        return game.Player.PlayerGoalStep.Value >= m_tutorialSteps;
    }

    /// <summary>
    /// Reveals the entry menu in stages: dialog 1 at 0.5 s, dialog 2 at 2.5 s and the farm-away
    /// button at 3.5 s after the menu opens.
    /// </summary>
    IEnumerator ShowTutorialEntryMenu()
    {
        TutorialEntryMenu.SetActive(true);
        yield return new WaitForSeconds(0.5f);
        TutorialEntryDialog1.SetActive(true);
        yield return new WaitForSeconds(2.0f);
        TutorialEntryDialog2.SetActive(true);
        yield return new WaitForSeconds(1);
        TutorialEntryFarmAwayButton.SetActive(true);
    }

    public void FarmAwayPressed()
    {
        game.UI.closeMenus("ClosedCutScene");
        // The step must be 0 before BindSubs runs, so that SetupStep starts the first goal and the
        // Skip(1) in BindSubs drops this value rather than treating it as progress.
        game.Player.PlayerGoalStep.Value = 0;
        goals.SetupGoal();
        BindSubs();
    }

    void BindSubs()
    {

        // Skip(1) drops the value the reactive property replays on subscribe, so only later
        // increases raise the maximum. Example: resuming at step 4 leaves the max at 0 and the
        // current step at 4. When the player reaches 5, the max becomes 5 and Update plays the 4
        // to 5 transition.
        game.Player.PlayerGoalStep.Skip(1).Where(step => step > m_maxVisualStep).Subscribe(step =>
        {
            m_maxVisualStep = step;
        }).AddTo(this);
        // The current step is set up at once, with no completed animation.
        SetupStep(game.Player.PlayerGoalStep.Value);
        m_currentVisualStep = game.Player.PlayerGoalStep.Value;
    }

    void Update()
    {
        // If the goal step jumps from 2 to 4, this fires twice. First it plays 2 to 3; once
        // SetupStep(3) reopens TransitionAllowed, it plays 3 to 4. Each skipped goal is therefore
        // shown and completed in turn.
        if (m_currentVisualStep < m_maxVisualStep && TransitionAllowed.Value)
        {
            TransitionAllowed.Value = false;
            StartCoroutine(TutorialStepTransition(m_currentVisualStep));
            m_currentVisualStep++;
        }
    }

    /// <summary>
    /// Plays the completed effect for transitionFrom, about 2.5 s in all, then sets up the
    /// following step.
    /// </summary>
    IEnumerator TutorialStepTransition(int transitionFrom)
    {
        GoalCompleted.SetActive(true);
        yield return new WaitForSeconds(0.5f);
        m_goalAnimator.SetTrigger("GoalCompleted");
        yield return new WaitForSeconds(2.0f);
        Goal.SetActive(false);
        GoalCompleted.SetActive(false);
        SetupStep(transitionFrom + 1);
    }

    private void SetupStep(int step)
    {
        // For the final step no goal text is read and TransitionAllowed stays false, so Update
        // starts no more transitions. The switch's default then finishes the tutorial.
        if (step != m_tutorialSteps)
        {
            GoalText.text = goals.Items[step].description;
            Goal.SetActive(true);
            TransitionAllowed.Value = true;
        }

        SetupUIElementsForStep(step);
    }

    private void SetupUIElementsForStep(int step)
    {
        // Steps 0 to 10 each have their own setup. Every other value, including 11, ends the
        // tutorial.
        switch (step)
        {
            case 0:
                TutorialStep0();
                break;
            case 1:
                TutorialStep1();
                break;
            case 2:
                TutorialStep2();
                break;
            case 3:
                TutorialStep3();
                break;
            case 4:
                TutorialStep4();
                break;
            case 5:
                TutorialStep5();
                break;
            case 6:
                TutorialStep6();
                break;
            case 7:
                TutorialStep7();
                break;
            case 8:
                TutorialStep8();
                break;
            case 9:
                TutorialStep9();
                break;
            case 10:
                TutorialStep10();
                break;
            default:
                TutorialCompleted();
                break;
        }
    }

    private void hideFingerDuringMenu(int step)
    {
        // Emits once the goal step differs from step. This stops the menu handling when the
        // tutorial moves on.
        var playerGoalNotStep = game.Player.PlayerGoalStep.Where((currentStep) => { return currentStep != step; });
        // A RemoveFinger is emitted when a menu is open, a finger is flagged as shown and the
        // toggle menu is off. Switch then waits for MenuOpen to turn false with the finger still
        // flagged and emits ShowFinger, and a newer removal replaces a pending one. Only animator
        // triggers are sent; m_showingFinger is left true, which lets the finger come back.
        var menuStates = game.UI.MenuOpen.CombineLatest(m_showingFinger, (m, f) => { return m && f && !game.UI.ToggleMenuOn.Value; }).Where((shouldHideDuringMenu) => { return shouldHideDuringMenu; }).Select((_) => { return "RemoveFinger"; }).Select(rm => Observable.Return(rm).Concat(game.UI.MenuOpen.Where(m => !m && m_showingFinger.Value).Select(_ => "ShowFinger"))).Switch().TakeUntil(playerGoalNotStep).ToReactiveProperty();
        // Once menuStates ends, a last ShowFinger is sent only if the latest state was
        // RemoveFinger, so the animator is not left in the removed pose.
        var showFinger = Observable.Return("ShowFinger").Where(_ => menuStates.Value == "RemoveFinger");
        menuStates.Concat(showFinger).Do(d => Debuggable.debugTMP(this, step + " DIPPA: " + d)).Subscribe(state =>
        {
            FingerAnimator.SetTrigger(state);
        }).AddTo(this);


    }
    private void TutorialStep0()
    {      
        ShowFinger(m_fingerPositions["Carrots"], Quaternion.Euler(0, 0, 0), "show step0");
        game.UI.ShowPlayerXP.Value = true;
        game.UI.ShowCoins.Value = true;
        // Each subscription replays the current step. If the step has already moved past 0 when
        // this runs, the stream fires immediately.
        var playerGoalNot0 = game.Player.PlayerGoalStep.Where((step) => { return step != 0; }).Select((int _) => { return false; });
        // The TakeUntil ends the stream on the first change away from 0, and the Concat adds a
        // closing false, so the carrot finger is hidden when step 0 is left.
        var fingerMsg = playerGoalNot0.TakeUntil(playerGoalNot0).Concat(Observable.Return(false));
        fingerMsg.Subscribe((_) =>
        {
            FingerTapped("hide step0");
        }).AddTo(this);
        hideFingerDuringMenu(0);
    }

    private void TutorialStep1()
    {
        game.UI.ShowPlayerXP.Value = true;
        game.UI.ShowCoins.Value = true;
        var playerGoalNot1 = game.Player.PlayerGoalStep.Where((step) => { return step != 1; }).Select((int _) => { return false; });;
        //subscription only when step one
        var stepOneDone = game.Player.PlayerGoalStep.Where((step) => { return step == 1; }).SelectMany((_) => {
            // Only while the step is 1, each pointer entering the carrot plot counts as an event.
            // TakeUntil ends this inner stream when the step changes.
            return game.Plots["Carrots"].GetComponent<PlotManager>().OnPointerEnterAsObservable().TakeUntil(playerGoalNot1);
        });
        // Each entry restarts a one-second timer through Switch, so the finger returns 1 s after
        // the most recent entry.
        var delay = stepOneDone.Select((_) => { return Observable.Return(true).Delay(TimeSpan.FromSeconds(1)); }).Switch();
        var startTimer = stepOneDone.Select((_) => { return false; });
        // The finger starts shown, hides on each entry (false) and returns when the timer fires
        // (true). DistinctUntilChanged drops repeats, and a closing false hides the finger when
        // step 1 ends.
        var fingerMsgMerge = startTimer.Merge(delay).DistinctUntilChanged().StartWith(true).TakeUntil(playerGoalNot1).Concat(Observable.Return(false));
        fingerMsgMerge.Subscribe((show)=> {
            if (show)
            {
                ShowFinger(m_fingerPositions["Carrots"], Quaternion.Euler(0, 0, 0), "show step1");
            }
            else
            {
                if (m_showingFinger.Value)
                {
                    FingerTapped("hide step1");
                }
            }
        }).AddTo(this);

        hideFingerDuringMenu(1);
    }

    private void TutorialStep2()
    {
        game.UI.ShowPlayerXP.Value = true;
        game.UI.ShowCoins.Value = true;
        game.UI.ShowPlantButton.Value = true;
        var playerGoalNot2 = game.Player.PlayerGoalStep.Where((step) => { return step != 2; }).Select((int _) => { return false; });
        // While the step is 2, relays each ToggleMenuOn value. The inner stream ends when the step
        // moves on.
        var stepTwoObs = game.Player.PlayerGoalStep.Where((step) => { return step == 2; }).SelectMany((_) => { return game.UI.ToggleMenuOn.TakeUntil(playerGoalNot2); });
        // Toggle on maps to false at once. Toggle off maps to true after 1 s, and Switch drops a
        // pending true if the toggle flips back first.
        var delay2 = stepTwoObs.Select((toggleOn) => { return Observable.Return(!toggleOn).Delay(TimeSpan.FromSeconds(toggleOn ? 0 : 1)); }).Switch();
        // Example: toggle off at t = 0 shows the plant-button finger at t = 1. Toggle on produces
        // false from both branches, and DistinctUntilChanged keeps only one.
        var fingerMsgPlantMerge = stepTwoObs.Where((toggle) => { return toggle; }).Select((_) => { return false; }).Merge(delay2).DistinctUntilChanged();
        fingerMsgPlantMerge.Subscribe((show) => {
            if (show)
            {
                ShowFinger(m_fingerPositions["PlantButton"], m_fingerRotations["PlantButton"], "show - step2 obs1");
            }
            else
            {
                
                if (m_showingFinger.Value)
                {
                    FingerTapped("hide - step2 obs1");
                }
            }
        }).AddTo(this);
        // Emits 1 at once, then each carrot production amount above 1 until step 2 ends. Every
        // emission first hides the carrot finger and restarts the affordability check below.
        var carrotPlants = Observable.Return(1f).Concat(game.Plots["Carrots"].GetComponent<PlotManager>().State.ProductionAmount.Where((amount) => { return amount > 1; }).TakeUntil(playerGoalNot2));
        // True while money covers the carrot plot's stack price. It is recomputed when either
        // value changes, and emits only after both have a value.
        var canAfford = game.Player.Money.CombineLatest(game.Plots["Carrots"].GetComponent<PlotManager>().StackPrice, (money, stackPrice) => { return money >= stackPrice; });
        // The three Switch calls flatten toggle, then carrot emission, then affordability to the
        // latest inner stream. Affordable yields true after 1 s; unaffordable yields false at
        // once.
        var plantsAvailable = stepTwoObs.Select((toggleOn) =>
        {
            return carrotPlants.Select((_) =>
            {
                return canAfford.Select((can) => { return Observable.Return(can).Delay(TimeSpan.FromSeconds(can ? 1 : 0)); });
            });
        }).Switch().Switch().Switch();
        // Ends when the toggle turns off and adds a closing false, so the carrot finger goes away
        // with the toggle menu.
        var showAfter2sofPlant = carrotPlants.Select((__) => { return false; }).Merge(plantsAvailable).DistinctUntilChanged().TakeUntil(stepTwoObs.Where(toggle => !toggle)).Concat(Observable.Return(false));

        // Resubscribes to showAfter2sofPlant each time the toggle turns on, so the carrot finger
        // logic runs only while the toggle menu is open. A closing false follows when step 2 ends.
        var fingerMsgSeedsMerge = stepTwoObs.Where((toggle) => { return toggle; }).Select((_) => { return showAfter2sofPlant; }).Switch().TakeUntil(playerGoalNot2).Concat(Observable.Return(false));
        fingerMsgSeedsMerge.Subscribe((show) => {
            if (show)
            {
                ShowFinger(m_fingerPositions["Carrots"], Quaternion.Euler(0, 0, 0), "show - step2 obs2");
            }
            else
            {
                
                if (m_showingFinger.Value)
                {
                    FingerTapped("hide - step2 obs2");
                }
            }
        }).AddTo(this);

        hideFingerDuringMenu(2);
    }

    private void TutorialStep3()
    {
        game.UI.ShowPlayerXP.Value = true;
        game.UI.ShowCoins.Value = true;
        game.UI.ShowPlantButton.Value = true;

        var playerGoalNot3 = game.Player.PlayerGoalStep.Where((step) => { return step != 3; }).Select((int _) => { return false; });
        var stepThreeObs = game.Player.PlayerGoalStep.Where((step) => { return step == 3; }).SelectMany((_) => { return game.UI.ToggleMenuOn.TakeUntil(playerGoalNot3); });
        // The reverse of step 2: turning the toggle on shows the plant-button finger after 1 s,
        // and turning it off hides the finger at once.
        var delay2 = stepThreeObs.Select((toggleOn) => { return Observable.Return(toggleOn).Delay(TimeSpan.FromSeconds(!toggleOn ? 0 : 1)); }).Switch();
        var fingerMsgPlantMerge = stepThreeObs.Where((toggle) => { return !toggle; }).Select((_) => { return false; }).Merge(delay2).DistinctUntilChanged();
        fingerMsgPlantMerge.Subscribe((show) => {
            if (show)
            {
                ShowFinger(m_fingerPositions["PlantButton"], m_fingerRotations["PlantButton"], "show - step3 obs1");
            }
            else
            {
                
                if (m_showingFinger.Value)
                {
                    FingerTapped("hide - step3 obs1");
                }
            }
        }).AddTo(this);

        // Emits true at once, then again each time the cow plot reports unlocked, until step 3
        // ends.
        var cowLocked = Observable.Return(true).Concat(game.Plots["Cows"].GetComponent<PlotManager>().State.Locked.Where((locked) => { return !locked; }).TakeUntil(playerGoalNot3));
        // Checks money against the cow plot's ingredient unlock price, re-read on every money
        // change.
        var canAfford = game.Player.Money.Select((money) => { return game.Plots["Cows"].GetComponent<PlotManager>().Data.Economy.IngredientUnlockPrice <= money; });
        var plantsAvailable = stepThreeObs.Select((toggleOn) => {
            return cowLocked.Select((_) => {
                return canAfford.Select((can) => { return Observable.Return(can).Delay(TimeSpan.FromSeconds(can ? 1 : 0)); });
            });
        }).Switch().Switch().Switch();
        // Ends, with a closing false, when the toggle turns on.
        var showAfter2sofPlant = cowLocked.Select((__) => { return false; }).Merge(plantsAvailable).DistinctUntilChanged().TakeUntil(stepThreeObs.Where(toggle => toggle)).Concat(Observable.Return(false));

        // The cow finger logic runs only while the toggle is off and is resubscribed on each off.
        // It closes with false when step 3 ends.
        var fingerMsgSeedsMerge = stepThreeObs.Where((toggle) => { return !toggle; }).Select((_) => { return showAfter2sofPlant; }).Switch().TakeUntil(playerGoalNot3).Concat(Observable.Return(false));
        fingerMsgSeedsMerge.Subscribe((show) => {
            if (show)
            {
                ShowFinger(m_fingerPositions["Cows"], Quaternion.Euler(0, 0, 0), "show - step3 obs2");
            }
            else
            {
                
                if (m_showingFinger.Value)
                {
                    FingerTapped("hide - step3 obs2");
                }
            }
        }).AddTo(this);

        hideFingerDuringMenu(3);
    }

    private void TutorialStep4()
    {
        game.UI.ShowPlayerXP.Value = true;
        game.UI.ShowCoins.Value = true;
        game.UI.ShowPlantButton.Value = true;
        // No finger is wired for this step; it only widens the HUD and shows the plant reminder.
        plantReminder.gameObject.SetActive(true);
    }

    private void TutorialStep5()
    {
        game.UI.ShowPlayerXP.Value = true;
        game.UI.ShowCoins.Value = true;
        game.UI.ShowPlantButton.Value = true;
        game.UI.ShowGems.Value = true;
        game.UI.ShowSeeds.Value = true;
        game.UI.ShowFarmImprovementButton.Value = true;
        game.UI.ShowGems.Value = true;
        game.UI.ShowPlotDiscState.Value = true;

        plantReminder.gameObject.SetActive(false);
        var playerGoalNot5 = game.Player.PlayerGoalStep.Where((step) => { return step != 5; }).Select((int _) => { return false; });
        var stepFiveOfficeOpen = game.Player.PlayerGoalStep.Where((step) => { return step == 5; }).SelectMany((_) => { return game.UI.FarmImprovementOfficeOpen.TakeUntil(playerGoalNot5); });
        // True when the improvement office or any menu is open. CombineLatest emits nothing until
        // both sources have produced a value.
        var officeOrMenu = stepFiveOfficeOpen.CombineLatest(game.UI.MenuOpen, (office, menu) => { return office || menu; }).TakeUntil(playerGoalNot5);
        var stepFiveOfficeToggle = game.Player.PlayerGoalStep.Where((step) => { return step == 5; }).SelectMany((_) => { return game.UI.ToggleMenuOn.TakeUntil(playerGoalNot5); });
        // Starts as if the toggle were on, so the plant-button finger appears 1 s into step 5
        // without waiting for a toggle change.
        var plantToggle = Observable.Return(true).Concat(stepFiveOfficeToggle);

        var delayPlant = plantToggle.Select((toggleOn) => { return Observable.Return(toggleOn).Delay(TimeSpan.FromSeconds(!toggleOn ? 0 : 1)); }).Switch();
        var fingerMsgPlantMerge = plantToggle.Where((toggle) => { return !toggle; }).Select((_) => { return false; }).Merge(delayPlant).DistinctUntilChanged();
        fingerMsgPlantMerge.Subscribe((show) => {
            if (show)
            {
                ShowFinger(m_fingerPositions["PlantButton"], m_fingerRotations["PlantButton"], "show - step5 obs1");
            }
            else
            {
                if (m_showingFinger.Value)
                {
                    FingerTapped("hide - step5 obs1");
                }
            }
        }).AddTo(this);

        
        // The farm-improvement finger wants no office or menu open and the toggle off, and then
        // shows after 1 s. Any other combination maps to false at once.
        var officeShouldShow = officeOrMenu.CombineLatest(plantToggle, (open, toggled) => { return !open && !toggled; }).Select((shouldshow) => { return Observable.Return(shouldshow).Delay(TimeSpan.FromSeconds(shouldshow ? 1 : 0)); }).Switch();
        // Opening the office or a menu hides this finger immediately.
        var fingerMsgOfficeMerge = officeOrMenu.Where((toggle) => { return toggle; }).Select((_) => { return false; }).Merge(officeShouldShow).DistinctUntilChanged();

        fingerMsgOfficeMerge.Subscribe((show) => {
            if (show)
            {
                ShowFinger(m_fingerPositions["FarmImprovement"], m_fingerRotations["FarmImprovement"], "show - step5 obs2");
            }
            else
            {
                if (m_showingFinger.Value)
                {
                    FingerTapped("hide - step5 obs2");
                }
            }
        }).AddTo(this);
        //FINGER FOR CARROT AUTOMATOR
        var affordProduction = game.Player.Money.Select((money) => { return new Big.BigDouble(1000) <= money; });
        // Follows the improvement home tab through its enable and disable events until step 5
        // ends. It starts false, so a tab already open when the step begins counts as closed until
        // it is enabled again.
        var homeTabOpen = new ReactiveProperty<bool>();
        ImprovementHomeTab.OnEnableAsObservable().TakeUntil(playerGoalNot5).Subscribe((_) => { homeTabOpen.Value = true; }).AddTo(this);
        ImprovementHomeTab.OnDisableAsObservable().TakeUntil(playerGoalNot5).Subscribe((_) => { homeTabOpen.Value = false; }).AddTo(this);
        // The carrot-automator finger shows 1 s after the home tab is open and money is at least
        // 1000. Otherwise it maps to false at once.
        var showUpgradable = homeTabOpen.CombineLatest(affordProduction, (open, afford) => { return open && afford; }).Select((shouldshow) => { return Observable.Return(shouldshow).Delay(TimeSpan.FromSeconds(shouldshow ? 1 : 0)); }).Switch();
        var upgradableFinger = homeTabOpen.Where((toggle) => { return !toggle; }).Select((_) => { return false; }).Merge(showUpgradable).DistinctUntilChanged();
        // The closing false hides the automator finger when step 5 ends.
        var fingerMsgUpgradableMerge = upgradableFinger.TakeUntil(playerGoalNot5).Concat(Observable.Return(false));
        fingerMsgUpgradableMerge.Subscribe((show) => {
            if (show)
            {
                ShowFinger(m_fingerPositions["CarrotAutomator"], Quaternion.Euler(0, 0, 0), "show - step5 obs3");
            }
            else
            {
                if (m_showingFinger.Value)
                {
                    FingerTapped("hide - step5 obs3");
                }
            }
        }).AddTo(this);
    }
    private void TutorialStep6()
    {
        game.UI.ShowPlayerXP.Value = true;
        game.UI.ShowCoins.Value = true;
        game.UI.ShowPlantButton.Value = true;
        game.UI.ShowFarmImprovementButton.Value = true;
        game.UI.ShowGems.Value = true;
        game.UI.ShowSeeds.Value = true;
        game.UI.ShowPlotDiscState.Value = true;
        game.UI.ShowCloudButton.Value = true;


        var playerGoalNot6 = game.Player.PlayerGoalStep.Where((step) => { return step != 6; }).Select((int _) => { return false; });
        // Relays every MenuOpen value while the step is 6.
        var anyMenuOpen = game.Player.PlayerGoalStep.Where((step) => { return step == 6; }).SelectMany((_) => { return game.UI.MenuOpen.TakeUntil(playerGoalNot6); });
        // Menus closing shows the cloud finger after 1 s. A menu opening hides it at once.
        var cloudMenuShowing = anyMenuOpen.Select((shouldHide) => { return Observable.Return(!shouldHide).Delay(TimeSpan.FromSeconds(shouldHide ? 0 : 1)); }).Switch();
        var fingerMsgCloudMerge = anyMenuOpen.Where((open) => { return open; }).Select((_) => { return false; }).Merge(cloudMenuShowing).DistinctUntilChanged();
        
        fingerMsgCloudMerge.TakeUntil(playerGoalNot6).Concat(Observable.Return(false)).Subscribe((show) => {
            if (show)
            {
                // The cloud's position is converted at show time, so the finger goes to wherever
                // the cloud is at that moment.
                ShowFinger(UIcam.ViewportToWorldPoint(Camera.main.WorldToViewportPoint(CloudTransform.position)), m_fingerRotations["Cloud"], "show - step6 obs1");
            }
            else
            {
                
                if (m_showingFinger.Value)
                {
                    FingerTapped("hide - step6 obs1");
                }
            }
        }).AddTo(this);
    }
    private void TutorialStep7()
    {
        // Adds the farmer and more-games buttons and brings back the plant reminder. No finger is
        // wired for this step.
        plantReminder.gameObject.SetActive(true);
        game.UI.ShowPlayerXP.Value = true;
        game.UI.ShowCoins.Value = true;
        game.UI.ShowPlantButton.Value = true;
        game.UI.ShowFarmImprovementButton.Value = true;
        game.UI.ShowGems.Value = true;
        game.UI.ShowSeeds.Value = true;
        game.UI.ShowPlotDiscState.Value = true;
        game.UI.ShowCloudButton.Value = true;
        game.UI.ShowFarmerButton.Value = true;
        game.UI.ShowMoreGamesButton.Value = true;
    }
    private void TutorialStep8()
    {
        plantReminder.gameObject.SetActive(false);
        game.UI.ShowPlayerXP.Value = true;
        game.UI.ShowCoins.Value = true;
        game.UI.ShowPlantButton.Value = true;
        game.UI.ShowFarmImprovementButton.Value = true;
        game.UI.ShowGems.Value = true;
        game.UI.ShowSeeds.Value = true;
        game.UI.ShowPlotDiscState.Value = true;
        game.UI.ShowCloudButton.Value = true;
        game.UI.ShowSunButton.Value = true;
        game.UI.ShowFarmerButton.Value = true;
        game.UI.ShowMoreGamesButton.Value = true;
        var playerGoalNot8 = game.Player.PlayerGoalStep.Where((step) => { return step != 8; }).Select((int _) => { return false; });
        var anyMenuOpen = game.Player.PlayerGoalStep.Where((step) => { return step == 8; }).SelectMany((_) => { return game.UI.MenuOpen.TakeUntil(playerGoalNot8); });
        // Same timing as step 6: menus closing shows the sun finger after 1 s, and opening a menu
        // hides it at once.
        var sunMenuShowing = anyMenuOpen.Select((shouldHide) => { return Observable.Return(!shouldHide).Delay(TimeSpan.FromSeconds(shouldHide ? 0 : 1)); }).Switch();
        var fingerMsgSunMerge = anyMenuOpen.Where((open) => { return open; }).Select((_) => { return false; }).Merge(sunMenuShowing).DistinctUntilChanged();

        fingerMsgSunMerge.TakeUntil(playerGoalNot8).Concat(Observable.Return(false)).Subscribe((show) => {
            if (show)
            {
                //need to calculate manually as stupid spin messes world cords
                Vector3[] spinCorners = new Vector3[4];
                SunTransform.GetWorldCorners(spinCorners);
                // Index 3 is the bottom-right corner of the sun's rect, read from its current
                // world corners.
                ShowFinger(spinCorners[3], Quaternion.Euler(0, 0, 0), "show - step8 obs1");
            }
            else
            {
                
                if (m_showingFinger.Value)
                {
                    FingerTapped("hide - step8 obs1");
                }
            }
        }).AddTo(this);
    }
    private void TutorialStep9()
    {
        plantReminder.gameObject.SetActive(true);
        game.UI.ShowPlayerXP.Value = true;
        game.UI.ShowCoins.Value = true;
        game.UI.ShowPlantButton.Value = true;
        game.UI.ShowFarmImprovementButton.Value = true;
        game.UI.ShowGems.Value = true;
        game.UI.ShowSeeds.Value = true;
        game.UI.ShowPlotDiscState.Value = true;
        game.UI.ShowCloudButton.Value = true;
        game.UI.ShowSunButton.Value = true;
        game.UI.ShowHarvestButton.Value = true;
        game.UI.ShowFarmerButton.Value = true;
        game.UI.ShowMoreGamesButton.Value = true;
		// SetupStep has just activated Goal. During a sun event it is hidden again.
		if(game.SunEventOn.Value){
			Goal.SetActive(false);
		}
    }
    private void TutorialStep10()
    {
        plantReminder.gameObject.SetActive(false);
        game.UI.ShowPlayerXP.Value = true;
        game.UI.ShowCoins.Value = true;
        game.UI.ShowPlantButton.Value = true;
        game.UI.ShowFarmImprovementButton.Value = true;
        game.UI.ShowGems.Value = true;
        game.UI.ShowSeeds.Value = true;
        game.UI.ShowPlotDiscState.Value = true;
        game.UI.ShowCloudButton.Value = true;
        game.UI.ShowSunButton.Value = true;
        game.UI.ShowHarvestButton.Value = true;
        game.UI.ShowFarmerButton.Value = true;
        game.UI.ShowMoreGamesButton.Value = true;
        // As in step 9, Goal is hidden again during a sun event. Step 10 shows the same HUD but
        // without the plant reminder.
        if(game.SunEventOn.Value){
			Goal.SetActive(false);
		}
    }

    private void TutorialCompleted()
    {
        // Turns on every HUD element and marks TutorialDone, then destroys this object. The
        // AddTo(this) subscriptions are disposed with it.
        game.UI.TutorialDone.Value = true;
        game.UI.ShowPlayerXP.Value = true;
        game.UI.ShowCoins.Value = true;
        game.UI.ShowGems.Value = true;
        game.UI.ShowSeeds.Value = true;
        game.UI.ShowPlotDiscState.Value = true;
        game.UI.ShowPlantButton.Value = true;
        game.UI.ShowFarmerButton.Value = true;
        game.UI.ShowFarmImprovementButton.Value = true;
        game.UI.ShowMoreGamesButton.Value = true;
        game.UI.ShowCloudButton.Value = true;
        game.UI.ShowSunButton.Value = true;
        game.UI.ShowHarvestButton.Value = true;
        TutorialFinger.SetActive(false);
        Goal.SetActive(false);
        GoalCompleted.SetActive(false);
        SkipTutorialButton.SetActive(false);
        Destroy(this.gameObject);
    }

    public void SkipTutorial()
    {
        // Moving the step to the end makes CheckTutorialDone true for this player from then on.
        game.Player.PlayerGoalStep.Value = m_tutorialSteps; //not used but just in case
        TutorialCompleted();
    }

    void FingerTapped(string dbgMsg)
    {
        // The flag is cleared along with the trigger, so later hide branches skip a second
        // RemoveFinger and hideFingerDuringMenu treats the finger as gone.
        m_showingFinger.Value = false;
        FingerAnimator.SetTrigger("RemoveFinger");
    }

    void ShowFinger(Vector3 location, Quaternion rot, string dgbMsg)
    {
        m_showingFinger.Value = true;
        TutorialFinger.transform.rotation = rot;
        // z is forced to -5, whatever depth the source point had.
        TutorialFinger.transform.position = new Vector3(location.x, location.y, -5);
        FingerAnimator.SetTrigger("ShowFinger");
    }
}
